/*
 * Shows a two-page info-board tutorial when the treasure buff shop opens. Opening the shop starts
 * detection and ends it again one second later. EventProgression then dims the screen, blocks
 * closing UI panels and shows two texts, each of which advances on a click or a timeout. At the
 * end it undoes each of those changes.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;
using NiceUI.Extension;

public class TreasureRewardTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        TreasureBuffShop.OnBeginInteract += OnOpenTreasureReward;
    }

    public override void UnassignEventTrigger()
    {
        TreasureBuffShop.OnBeginInteract -= OnOpenTreasureReward;
    }

    void OnOpenTreasureReward(List<EBuffId> pickList)
    {
        TryBeginDetecting();
        UpdateEx.DelayRun(1f, EndDetecting);
    }
    
    public override IEnumerator<float> EventProgression()
    {
        var infoBoard = InteractEventManager.Instance.infoBoard;
        InteractEventManager.Instance.blackBackground.gameObject.SetActive(true); 
        infoBoard.gameObject.SetActive(true);
        // Auto-hide is switched off for the sequence and back on at its end, so the board is not
        // hidden automatically during the tutorial.
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(false);
        
        InteractEventManager.Instance.SetInfoBoardPos(.7f, .35f);
        PlayerController.Instance.canCloseUIPanel = false;
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        yield return Timing.WaitForSeconds(.5f);
        SetLocalTime();
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(3f));
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        
        yield return Timing.WaitForSeconds(.5f);
        SetLocalTime();
        // The second page allows 6 seconds, against 3 for the first.
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(6f));
        InteractEventManager.Instance.blackBackground.gameObject.SetActive(false);
        PlayerController.Instance.canCloseUIPanel = true;
        InteractEventManager.Instance.ResetInfoBoardPos();
        
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(true);
        infoBoard.gameObject.SetActive(false);
    }
}
