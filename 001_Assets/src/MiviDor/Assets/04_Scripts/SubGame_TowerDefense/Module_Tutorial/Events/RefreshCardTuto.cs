/*
 * Tutorial step that points the guide hand at the card refresh button and shows an info board
 * until the player clicks, refreshes, or a timeout passes. Detection opens when the tower defense
 * scene is entered and closes on game clear, through handlers on the TD scene manager; the
 * progression then drives the hand and board held by InteractEventManager.
 */
using MEC;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

// 0: 教學刷新卡牌
// 1: none
public class RefreshCardTuto : InteractEvent
{

    public override void AssignEventTrigger()
    {
        // Without a TD scene manager no handler is attached, so this step cannot start in other
        // scenes.
        var sceneManager_TD = GameManager.Instance.SceneManager_TD;
        if(sceneManager_TD == null) { 
            return;
        }
            

        sceneManager_TD.OnEnterTd += TryBeginDetecting;
        sceneManager_TD.OnGameClear += EndDetecting;
    }

    public override void UnassignEventTrigger()
    {
        var sceneManager_TD = GameManager.Instance.SceneManager_TD;
        if (sceneManager_TD == null) {
            return;
        }
        
        sceneManager_TD.OnEnterTd -= TryBeginDetecting;
        sceneManager_TD.OnGameClear -= EndDetecting;
    }

    /// <summary>
    /// interact事件的執行流程，事件的內容。
    /// return 'float.NegativeInfinity' to stop
    /// </summary>
    /// <returns></returns>
    public override IEnumerator<float> EventProgression()
    {
        HandIndicator hand = InteractEventManager.Instance.handIndicator;
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        RefreshBdBtn refreshBtn = UIManager.Instance.UIBuildPanel.refreshBdBtn;
        // Snapshot of the refresh count; e.g. if it is 2 here, the wait below ends once the button
        // reports 3.
        int refreshTimes = refreshBtn.RefreshTimes;

        // 顯示資訊板子
        infoBoard.gameObject.SetActive(true);
        InteractEventManager.Instance.SetInfoBoardPos(0.7f, 0.35f);
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));

        // 顯示指引手指
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();
        hand.SetRectTarget(refreshBtn.rectTransform());

        yield return Timing.WaitForSeconds(0.5f);

        // 開始計時器
        SetLocalTime();
        // The timer is set only after the half-second pause, so the 4 given to
        // AfterLastSetLocalTime counts from this point, not from when the board appeared.
        yield return Timing.WaitUntilTrue( // 當偵測結果為true，結束等待
                () => OnMouseClick()
                || refreshBtn.RefreshTimes > refreshTimes
                || AfterLastSetLocalTime(4));
        hand.SetRectTarget(null);

        // 重設置指引手指
        hand.SwitchToClicker();
        hand.gameObject.SetActive(false);

        // 隱藏資訊板子
        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.gameObject.SetActive(false);
    }
}
