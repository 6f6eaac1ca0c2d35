/*
 * Shows a treasure-set tutorial when the treasure buff shop offers at least one buff that belongs
 * to a set in BuffManager.TreasureSets. It can start in two ways. One is on shop opening, if the
 * event named by treasureTutoId has fired before and more than a second ago. The other is when
 * that event ends. Either way, detection stays open for one second. EventProgression shows two
 * info-board pages, then points a mirrored hand at the first active SetInfoBtn in the tech buff
 * panel, and at the end it restores the hand, the board and panel closing.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using UnityEngine;
using MEC;
using NiceUI.Extension;

public class TreasureSetTuto : InteractEvent
{
    public InteractEventId treasureTutoId;
    /// <summary>
    /// Kept from the latest shop opening so EventEnd can test it later.
    /// </summary>
    List<EBuffId> treasurePickList;
    public override void AssignEventTrigger()
    {
        TreasureBuffShop.OnBeginInteract += OnOpenTreasureReward;
        InteractEventManager.Instance.OnEventEnd += EventEnd;
    }

    void EventEnd(string id)
    {
        if (id == treasureTutoId && treasurePickList.Any(b => IsComboTreasure(b)))
        {
            TryBeginDetecting();
            UpdateEx.DelayRun(1f, EndDetecting);
        }
    }

    public override void UnassignEventTrigger()
    {
        TreasureBuffShop.OnBeginInteract -= OnOpenTreasureReward;
        InteractEventManager.Instance.OnEventEnd -= EventEnd;
    }

    void OnOpenTreasureReward(List<EBuffId> pickList)
    {
        treasurePickList = pickList;
        var interactEventInfo = InteractEventManager.InteractEventSavedateCache[treasureTutoId];
        // Example: if the other event last fired 0.5 seconds ago, this check fails and starting
        // detection is left to EventEnd once that event finishes.
        if(interactEventInfo.eventFireTimes > 0 && (System.DateTime.Now - interactEventInfo.eventLastFireDataTime).TotalSeconds > 1 && treasurePickList.Any(b => IsComboTreasure(b)))
        {
            TryBeginDetecting();
            UpdateEx.DelayRun(1f, EndDetecting);
        }
    }

    bool IsComboTreasure(EBuffId buffId)
    {
        // True when the contains list of any set holds the buff.
        return BuffManager.Instance.TreasureSets.Any(s => s.contains.Contains(buffId));
    }
    
    public override IEnumerator<float> EventProgression()
    {
        var hand = InteractEventManager.Instance.handIndicator;
        var infoBoard = InteractEventManager.Instance.infoBoard;
        hand.SetAutoHideByIndiePanel(false);
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(false);
        InteractEventManager.Instance.blackBackground.gameObject.SetActive(true);
        infoBoard.gameObject.SetActive(true);        
        InteractEventManager.Instance.SetInfoBoardPos(.7f, .35f);
        PlayerController.Instance.canCloseUIPanel = false;
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        yield return Timing.WaitForSeconds(.65f);
        SetLocalTime();
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(6f));
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        SetLocalTime();
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(6f));
        InteractEventManager.Instance.blackBackground.gameObject.SetActive(false);

        hand.gameObject.SetActive(true);
        // Mirrors the hand on X, and the same scale at the end restores it, so an X scale of 1
        // becomes -1 and then 1 again.
        hand.transform.localScale = Vector3.Scale(hand.transform.localScale, new Vector3(-1, 1, 1));
        hand.SwitchToPointer();
        var setInfoBtnList = new List<SetInfoBtn>();
        UIManager.Instance.UITechBuffPanel.transform.GetComponentsInChildrenRecursively(setInfoBtnList);
        var setInfoBtn = setInfoBtnList.FirstOrDefault(b => b.isActiveAndEnabled);
        // With no active button, the hand shows without a target and the second text stays on the
        // board.
        if(setInfoBtn != null)
        {
            hand.SetRectTarget(setInfoBtn.rectTransform());
            InteractEventManager.Instance.SetInfoBoardText(GetText(2));
        }
        yield return Timing.WaitForSeconds(.65f);
        SetLocalTime();
        // Also ends when the tech buff panel closes.
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(5f) || !UIManager.Instance.UITechBuffPanel.bActive);
        PlayerController.Instance.canCloseUIPanel = true;
        hand.transform.localScale = Vector3.Scale(hand.transform.localScale, new Vector3(-1, 1, 1));
        hand.SetRectTarget(null);
        hand.SwitchToClicker();
        hand.SetAutoHideByIndiePanel(true);
        hand.gameObject.SetActive(false);
        InteractEventManager.Instance.ResetInfoBoardPos();
        
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(true);
        infoBoard.gameObject.SetActive(false);
    }
}
