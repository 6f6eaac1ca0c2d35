/*
 * Tutorial step for rotating cards, started after a build ends unless the player has already
 * clicked a rotatable card button. The progression aims the guide hand at the first rotatable card
 * in hand while a SlowUpdate coroutine re-aims it whenever the hand size or refresh count changes.
 * It then waits for a rotatable-button click or a timeout, yields the stop value, and finally
 * shows a second text that waits for a click. The static BuildBtn.OnClickRotatableBtn event feeds
 * both the bRotateAnyCard flag and, only during the progression, the click counter.
 */
using MEC;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

// 0: 系統教學旋轉
// 1: none
public class RotateTuto : InteractEvent
{
    private int rotatableBtnClickTimes;
    /// <summary>
    /// Set on the first rotatable-button click and never cleared in this class, so from then on
    /// OnEndBuild no longer starts detection.
    /// </summary>
    private bool bRotateAnyCard;
    public override void AssignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            BuildManager.Instance.OnEndBuild += OnEndBuild;
            var sceneManager_TD = GameManager.Instance.SceneManager_TD;
            sceneManager_TD.OnGameOver += OnGameOver;
        }
        // BuildBtn's event is static, so it is subscribed even when no TD scene manager exists.
        BuildBtn.OnClickRotatableBtn += CheckAnyCardBeenRotate;
    }

    public override void UnassignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            BuildManager.Instance.OnEndBuild -= OnEndBuild;
            var sceneManager_TD = GameManager.Instance.SceneManager_TD;
            sceneManager_TD.OnGameOver -= OnGameOver;
        }
        BuildBtn.OnClickRotatableBtn -= CheckAnyCardBeenRotate;
    }

    private void OnEndBuild(Building building)
    {
        if (!bRotateAnyCard)
        {
            TryBeginDetecting();
        }
    }

    private void OnGameOver(bool clear)
    {
        EndDetecting();
    }

    private void CheckAnyCardBeenRotate()
    {
        bRotateAnyCard = true;
        // Raises the fire count from 0 to 1 only and leaves any higher count as is, so a rotation
        // done before the tutorial ran counts as one firing.
        if(eventInfo.eventFireTimes == 0)
        {
            ++eventInfo.eventFireTimes;
        }
    }

    private void OnClickRotatableBtn() {
        ++rotatableBtnClickTimes;
    }

    /// <summary>
    /// interact事件的執行流程，事件的內容。
    /// return 'float.NegativeInfinity' to stop
    /// </summary>
    /// <returns></returns>
    public override IEnumerator<float> EventProgression()
    {
        // 顯示資訊板子
        var infoBoard = InteractEventManager.Instance.infoBoard;
        var hand = InteractEventManager.Instance.handIndicator;
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();

        // 卡牌教學
        int ableRotateCardIndex = BuildManager.Instance.InHandCards.FindIndex((FCardInfo c) => c.IsRotatable());
        hand.SetTarget(UIManager.Instance.UIBuildPanel.GetBuildBtnByIndex(ableRotateCardIndex), 
            offset: Vector3.up*2 + Vector3.left);
        // The handle is kept because the re-aiming loop never ends by itself; it is killed after
        // the first stage.
        var updateHandler = Timing.RunCoroutine(UpdateHandIndicator(hand, infoBoard), Segment.SlowUpdate);

        infoBoard.gameObject.SetActive(true);
        InteractEventManager.Instance.SetInfoBoardPos(0.65f, 0.35f);
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));

        // 開始計時器
        SetLocalTime();

        rotatableBtnClickTimes = 0;
        // Subscribed only for this stage and removed below, so clicks outside the progression do
        // not change the counter.
        BuildBtn.OnClickRotatableBtn += OnClickRotatableBtn;

        yield return Timing.WaitUntilTrue(() =>
        (rotatableBtnClickTimes > 0)
        || AfterLastSetLocalTime(5));

        yield return float.NegativeInfinity;

        BuildBtn.OnClickRotatableBtn -= OnClickRotatableBtn;
        Timing.KillCoroutines(updateHandler);

        hand.SetTarget(null);
        hand.SwitchToClicker();
        hand.gameObject.SetActive(false);

        // 旋轉卡牌教學
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        yield return Timing.WaitUntilTrue(OnMouseClick);

        yield return float.NegativeInfinity;

        // 隱藏資訊板子
        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.gameObject.SetActive(false);
    }

    /// <summary>
    /// 操作教學手指的顯示位置，如果手牌剩下旋轉卡則停止
    /// </summary>
    /// <param name="hand"></param>
    /// <param name="infoBoard"></param>
    /// <returns></returns>
    private IEnumerator<float> UpdateHandIndicator(HandIndicator hand, Transform infoBoard) {
        int handCardCount = BuildManager.Instance.InHandCards.Count;
        int refreshCardTimes = UIManager.Instance.UIBuildPanel.refreshBdBtn.RefreshTimes;

        // Polls on each tick; the hand is searched again only when the hand size or refresh count
        // differs from the last seen values, e.g. 5 cards becoming 4 after a build, or the refresh
        // count rising from 0 to 1.
        while (true) {
            // 當目前手牌數量有變化，就尋找新的可旋轉卡牌索引
            // 若沒找到則關閉教學手指
            if (handCardCount != BuildManager.Instance.InHandCards.Count
                || refreshCardTimes != UIManager.Instance.UIBuildPanel.refreshBdBtn.RefreshTimes) {
                handCardCount = BuildManager.Instance.InHandCards.Count;
                refreshCardTimes = UIManager.Instance.UIBuildPanel.refreshBdBtn.RefreshTimes;

                int rotatableCardIndex = BuildManager.Instance.InHandCards.FindIndex((FCardInfo c) => c.IsRotatable());
                // With no rotatable card left, the hand and info board are both hidden; a later
                // change that brings one back shows them again.
                if (rotatableCardIndex == -1) {
                    hand.SetTarget(null);
                    hand.gameObject.SetActive(false);
                    infoBoard.gameObject.SetActive(false);
                }
                else {
                    hand.gameObject.SetActive(true);
                    infoBoard.gameObject.SetActive(true);
                    hand.ChangeTarget(UIManager.Instance.UIBuildPanel.GetBuildBtnByIndex(rotatableCardIndex));
                }
            }

            yield return 0;
        }
    }
}
