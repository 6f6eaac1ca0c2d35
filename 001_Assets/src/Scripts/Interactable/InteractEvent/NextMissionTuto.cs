/*
 * Guides the player from the data panel's next-mission button through the mission panel. Showing
 * the winning data panel opens a detection window from 0.5 to 1.5 seconds later. The progression
 * points the hand at the next-mission button, highlights two switch buttons in turn, and then
 * points at the confirm button. OnClick sets _click and the waits read it, so the flag is cleared
 * just before each wait.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NextMissionTuto : InteractEvent
{
    private bool _click;

    public override void AssignEventTrigger()
    {
        UIDataPanel.OnShowDataPanelWin += OnShowDataPanel;
    }

    public override void UnassignEventTrigger()
    {
        UIDataPanel.OnShowDataPanelWin -= OnShowDataPanel;
    }

    private void OnShowDataPanel()
    {
        UpdateEx.DelayRun(0.5f, TryBeginDetecting);
        UpdateEx.DelayRun(1.5f, EndDetecting);
    }

    public override IEnumerator<float> EventProgression()
    {
        var infoBoard = InteractEventManager.Instance.infoBoard;
        infoBoard.gameObject.SetActive(true);
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(false);

        Button missionChooseBtn = UIManager.Instance.UIDataPanel.nextMissionBtn;

        var hand = InteractEventManager.Instance.handIndicator;
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();
        hand.SetRectTarget(missionChooseBtn.rectTransform());

        InteractEventManager.Instance.SetInfoBoardPos(0.7f, 0.35f);
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        yield return Timing.WaitForSeconds(0.5f);
        yield return Timing.WaitUntilTrue(OnMouseClick);

        infoBoard.gameObject.SetActive(false);
        hand.gameObject.SetActive(false);
        InteractEventManager.Instance.ResetInfoBoardPos();

        // highlight 1
        yield return Timing.WaitUntilTrue(() => UIManager.Instance.UIDataPanel.missionChoose.bInteracting);
        InteractEventManager.Instance.OnClickHighlight += OnClick;
        // 避免玩家過快點擊，給highlight緩衝時間
        float timestamp = Time.unscaledTime;
        InteractEventManager.Instance.SetHighLight(UIMissionPanel.instance.advanceSwitchBtn.rectTransform(), 0.3f);
        InteractEventManager.Instance.SetInfoBoardPos(0.7f, 0.6f);
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        // Clicks during this 0.3-second buffer are ignored, because _click is cleared only after
        // it.
        yield return Timing.WaitUntilTrue(() => Time.unscaledTime - timestamp >= 0.3f);
        _click = false;
        yield return Timing.WaitUntilTrue(() => _click);

        // highlight 2
        Button supportsSwitchBtn = UIMissionPanel.instance.switchPanelInfinitySwitchBtn;
        InteractEventManager.Instance.SetHighLight(supportsSwitchBtn.rectTransform(), 0.1f);
        // 避免玩家過快點擊，給highlight緩衝時間
        timestamp = Time.unscaledTime;
        yield return Timing.WaitUntilTrue(() => Time.unscaledTime - timestamp >= 0.1f);
        _click = false;
        yield return Timing.WaitUntilTrue(() => _click);

        infoBoard.gameObject.SetActive(false);
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();
        hand.SetRectTarget(UIMissionPanel.instance.confirmBtn.rectTransform());
        InteractEventManager.Instance.DisableHighLight();
        // The confirm step advances on any mouse click after half a second.
        yield return Timing.WaitForSeconds(0.5f);
        yield return Timing.WaitUntilTrue(OnMouseClick);

        // The highlight handler stays subscribed through both highlight steps and the confirm
        // pointer, and is removed only here.
        InteractEventManager.Instance.OnClickHighlight -= OnClick;
        hand.gameObject.SetActive(false);
        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(true);
        infoBoard.gameObject.SetActive(false);
    }

    private void OnClick()
    {
        _click = true;
    }
}
