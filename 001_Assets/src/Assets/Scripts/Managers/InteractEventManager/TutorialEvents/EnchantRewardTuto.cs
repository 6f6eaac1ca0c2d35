/*
 * Runs a three-page info board walkthrough each time an enchant shop interaction begins, calling
 * TryBeginDetecting and scheduling EndDetecting through UpdateEx.DelayRun with 1. While it runs, a
 * black background covers the first two pages, the board's auto hide by indie panel is off and
 * canCloseUIPanel is false. The last click restores both settings and hides the board.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class EnchantRewardTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        EnchantShop.OnBeginInteract += OnOpenEnchantReward;
    }

    public override void UnassignEventTrigger()
    {
        EnchantShop.OnBeginInteract -= OnOpenEnchantReward;
    }
    
    private void OnOpenEnchantReward()
    {
        TryBeginDetecting();
        UpdateEx.DelayRun(1f, EndDetecting);
    }

    public override IEnumerator<float> EventProgression()
    {
        // prepare
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        InteractEventManager.Instance.blackBackground.gameObject.SetActive(true);
        infoBoard.gameObject.SetActive(true);
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(false);
        InteractEventManager.Instance.SetInfoBoardPos(0.7f, 0.35f);
        // Stays false until the final click, so all three click waits must complete before the
        // player can close panels again.
        PlayerController.Instance.canCloseUIPanel = false;
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        
        yield return Timing.WaitForSeconds(0.8f);
        
        yield return Timing.WaitUntilTrue(() => OnMouseClick());
        
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        
        // Yields a single MEC frame between the two click waits, as the 0.8-second wait does
        // before the first.
        yield return Mathf.NegativeInfinity;
        
        yield return Timing.WaitUntilTrue(() => OnMouseClick());

        InteractEventManager.Instance.blackBackground.gameObject.SetActive(false);
        InteractEventManager.Instance.SetInfoBoardText(GetText(2));
        
        yield return Mathf.NegativeInfinity;
        
        yield return Timing.WaitUntilTrue(() => OnMouseClick());

        PlayerController.Instance.canCloseUIPanel = true;
        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(true);
        infoBoard.gameObject.SetActive(false);
    }
}
