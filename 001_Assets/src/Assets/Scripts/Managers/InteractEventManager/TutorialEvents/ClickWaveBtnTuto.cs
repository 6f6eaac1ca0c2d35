/*
 * Points the hand at the next-wave button when the tower defense game starts, and hides it once
 * the first wave has begun. Subscriptions need both the scene manager and WaveManager; a click on
 * the next-wave button schedules EndDetecting through UpdateEx.DelayRun with 4.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class ClickWaveBtnTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        if(GameManager.Instance.SceneManager_TD != null && WaveManager.Instance != null)
        {
            SceneManagerTowerDefense sceneMgr = GameManager.Instance.SceneManager_TD;
            sceneMgr.OnGameStart += TryBeginDetecting;
            
            WaveManager.Instance.OnClickNextWaveBtn += DelayEndDetecting;
        }
    }
    
    public override void UnassignEventTrigger()
    {
        if(GameManager.Instance.SceneManager_TD != null && WaveManager.Instance != null)
        {
            SceneManagerTowerDefense sceneMgr = GameManager.Instance.SceneManager_TD;
            sceneMgr.OnGameStart -= TryBeginDetecting;
            
            WaveManager.Instance.OnClickNextWaveBtn -= DelayEndDetecting;
        }
    }

    private void DelayEndDetecting()
    {
        UpdateEx.DelayRun(4f, EndDetecting);
    }

    public override IEnumerator<float> EventProgression()
    {
        HandIndicator hand = InteractEventManager.Instance.handIndicator;
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        
        infoBoard.gameObject.SetActive(true);
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();
        // Uses the first child of UINextWavePanel as the target, so that panel needs at least one
        // child.
        hand.SetRectTarget(UIManager.Instance.UINextWavePanel.transform.GetChild(0).rectTransform(), Vector2.zero);
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));

        // Holds at least 1 second, even if a wave has already started.
        yield return Timing.WaitForSeconds(1f);
        
        // No timeout: the hand and board stay until WaveCount is above zero.
        yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount > 0);
        
        hand.SwitchToClicker();
        hand.SetRectTarget(null);
        hand.gameObject.SetActive(false);
        infoBoard.gameObject.SetActive(false);
    }
}
