/*
 * Walks the player through the card detail panel during tower defense. Refreshing cards calls
 * TryBeginDetecting and game over calls EndDetecting, while the PropBtn open and close events keep
 * openDetailPanel in step with the panel. EventProgression shows three info board pages and points
 * the hand at the refresh button on the second. It passes 0.25 to MultiplyTimeEffect at the start
 * and 1 at the end.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

/// 展示选牌界面功能
public class CardInfoTuto : InteractEvent
{
    /// <summary>
    /// Set and cleared only by the PropBtn handlers; the coroutine reads it to advance past the
    /// second page and to hold the third.
    /// </summary>
    private bool openDetailPanel;
    
    public override void AssignEventTrigger()
    {
        if(GameManager.Instance.SceneManager_TD != null)
        {
            RefreshBdBtn.OnRefreshCards += TryBeginDetecting;
            SceneManagerTowerDefense sceneMgr = GameManager.Instance.SceneManager_TD;
            sceneMgr.OnGameOver += OnGameOver;
            PropBtn.OnOpenDetailPanel += OpenDetail;
            PropBtn.OnCloseDetailPanel += CloseDetail;
        }
    }

    public override void UnassignEventTrigger()
    {
        if(GameManager.Instance.SceneManager_TD != null)
        {
            RefreshBdBtn.OnRefreshCards -= TryBeginDetecting;
            SceneManagerTowerDefense sceneMgr = GameManager.Instance.SceneManager_TD;
            sceneMgr.OnGameOver -= OnGameOver;
            PropBtn.OnOpenDetailPanel -= OpenDetail;
            PropBtn.OnCloseDetailPanel -= CloseDetail;
        }
    }
    
    private void OnGameOver(bool pass)
    {
        EndDetecting();
    }
    
    private void OpenDetail()
    {
        openDetailPanel = true;
    }
    
    private void CloseDetail()
    {
        openDetailPanel = false;
    }

    public override IEnumerator<float> EventProgression()
    {
        // prepare
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        HandIndicator hand = InteractEventManager.Instance.handIndicator;
        RefreshBdBtn refreshBtn = UIManager.Instance.UIBuildPanel.refreshBdBtn;
        
        infoBoard.gameObject.SetActive(true);
        InteractEventManager.Instance.SetInfoBoardPos(0.7f, 0.35f);
        GameManager.Instance.MultiplyTimeEffect(0.25f);
        SetLocalTime();
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        
        yield return Timing.WaitForSeconds(0.5f);
        
        // click to see this tab
        yield return Timing.WaitUntilTrue(OnMouseClick);
        
        InteractEventManager.Instance.SetInfoBoardPos(0.7f, 0.35f);
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();
        hand.SetRectTarget(refreshBtn.rectTransform(), Vector2.zero);
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        
        // There is no SetLocalTime for this page, so the 5 seconds count from the one on the first
        // page; opening the detail panel advances sooner.
        yield return Timing.WaitUntilTrue(() => AfterLastSetLocalTime(5f) || openDetailPanel);
        
        hand.SwitchToClicker();
        hand.SetRectTarget(null);
        hand.gameObject.SetActive(false);
        
        InteractEventManager.Instance.SetInfoBoardText(GetText(2));
        SetLocalTime();
        
        yield return Timing.WaitForSeconds(0.7f);

        // && binds tighter than ||, so this ends after 5 seconds, or on a click made while the
        // detail panel is closed; a click with the panel open does not advance.
        yield return Timing.WaitUntilTrue(()=> AfterLastSetLocalTime(5f) || OnMouseClick() && !openDetailPanel);

        GameManager.Instance.MultiplyTimeEffect(1f);
        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.gameObject.SetActive(false);
    }
}
