/*
 * Shows a two-page info board after the player cancels a building: each cancel calls
 * TryBeginDetecting and schedules EndDetecting through UpdateEx.DelayRun with 3. Each page stays
 * at least 0.5 seconds, then advances on a click or once 3 seconds have passed since the last
 * SetLocalTime.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class CancelBuildTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        BuildManager buildManager = BuildManager.Instance;
        buildManager.OnCancelBd += CancelBuild;
    }

    public override void UnassignEventTrigger()
    {
        BuildManager buildManager = BuildManager.Instance;
        buildManager.OnCancelBd -= CancelBuild;
    }

    private void CancelBuild(Building bd)
    {
        TryBeginDetecting();
        UpdateEx.DelayRun(3f, EndDetecting);
    }
    
    public override IEnumerator<float> EventProgression()
    {
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        
        infoBoard.gameObject.SetActive(true);
        InteractEventManager.Instance.SetInfoBoardPos(0.5f, 0.3f);
        SetLocalTime();
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        
        yield return Timing.WaitForSeconds(0.5f);
        
        yield return Timing.WaitUntilTrue(()=> OnMouseClick() || AfterLastSetLocalTime(3f));
        
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        // Restarts the reference time so the second page gets its own 3-second limit.
        SetLocalTime();
        
        yield return Timing.WaitForSeconds(0.5f);
        
        yield return Timing.WaitUntilTrue(()=> OnMouseClick() || AfterLastSetLocalTime(3f));

        infoBoard.gameObject.SetActive(false);
    }
}
