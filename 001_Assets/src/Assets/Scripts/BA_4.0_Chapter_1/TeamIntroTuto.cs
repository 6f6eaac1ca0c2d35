/*
 * Runs a team-selection tutorial after a stage reported by SceneManager_TD ends in a clear, and
 * OnExitTd ends detection. EventProgression steps through highlights, dialog lines and a team
 * selection, and each step waits for a click or a timeout before the next one starts. The click
 * flag is set by the highlight click handler for one frame only. That handler stays subscribed for
 * the whole sequence so the waits can poll the flag.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;
using NiceUI.Extension;
using UnityEngine.UI;

public class TeamIntroTuto : InteractEvent
{
    private bool click;
    public override void AssignEventTrigger()
    {
        if(!GameManager.Instance.SceneManager_TD) return;
        GameManager.Instance.SceneManager_TD.OnGameOver += OnGameOver;
        GameManager.Instance.SceneManager_TD.OnExitTd += OnExitTd;
    }

    public override void UnassignEventTrigger()
    {
        if (!GameManager.Instance.SceneManager_TD) return;
        GameManager.Instance.SceneManager_TD.OnGameOver -= OnGameOver;
        GameManager.Instance.SceneManager_TD.OnExitTd -= OnExitTd;
    }

    void OnGameOver(bool bGameClear)
    {
        // A game over without a clear starts nothing.
        if(bGameClear) TryBeginDetecting();
    }

    void OnExitTd()
    {
        EndDetecting();
    }
    
    public override IEnumerator<float> EventProgression()
    {
        // Waits out the mission panel's ActiveTime, then one more frame (MEC treats
        // NegativeInfinity as a one-frame wait), before the team list child positions are read.
        yield return Timing.WaitForSeconds(UIMissionPanel.instance.ActiveTime);
        yield return float.NegativeInfinity;
        InteractEventManager.Instance.SetHighLightByWorldPos(UIMissionPanel.instance.mainPanelTeamList.GetChild(1).GetChild(1).position, new Vector2(60f, 60f), .5f);
        InteractEventManager.Instance.OnClickHighlight += OnClick;
        yield return Timing.WaitForSeconds(1f);
        SetLocalTime();
        // SetLocalTime just before each wait lets AfterLastSetLocalTime measure from that point,
        // so every step moves on after 8 seconds if nobody clicks.
        yield return Timing.WaitUntilTrue(() => click || AfterLastSetLocalTime(8f));
        InteractEventManager.Instance.DisableHighLight();
        CutsceneManager.SetOnCutScene(true);
        CutsceneManager.SetCinematicView(true);
        CutsceneManager.SetDialogContent(GetText(0));
        CutsceneManager.SetDialogAnim(EPortraitId.assisitNormal);
        yield return Timing.WaitForSeconds(1f);
        SetLocalTime();
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(8f));
        CutsceneManager.SetDialogContent(GetText(1));
        yield return Timing.WaitForSeconds(.5f);
        SetLocalTime();
        yield return Timing.WaitUntilTrue(() => click || AfterLastSetLocalTime(8f));
        InteractEventManager.Instance.DisableHighLight();
        yield return Timing.WaitForSeconds(1f);
        UIMissionPanel.instance.SelectTeam(ETeamId.warMaster, false);
        yield return Timing.WaitForSeconds(.5f);
        CutsceneManager.SetDialogContent(GetText(2));
        // Selects the team again when that child object is still inactive after the first
        // selection.
        if(!UIMissionPanel.instance.mainPanelTeamList.GetChild(1).GetChild(2).GetChild(1).gameObject.activeSelf) UIMissionPanel.instance.SelectTeam(ETeamId.warMaster, false);
        yield return Timing.WaitForSeconds(1f);
        SetLocalTime();
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(8f));
        InteractEventManager.Instance.DisableHighLight();
        UIMissionPanel.instance.EnterMainPanel();
        CutsceneManager.DisableInfo();
        CutsceneManager.DisableDialogImg();
        yield return Timing.WaitForSeconds(1f);
        InteractEventManager.Instance.SetHighLightByWorldPos((Vector2)UIMissionPanel.instance.confirmBtn.transform.position + Vector2.left * 2.4f, new Vector2(140f, 90f), .5f);
        SetLocalTime();
        yield return Timing.WaitUntilTrue(() => click || AfterLastSetLocalTime(8f));
        InteractEventManager.Instance.DisableHighLight();
        InteractEventManager.Instance.OnClickHighlight -= OnClick;
        CutsceneManager.SetCinematicView(false);
        CutsceneManager.SetOnCutScene(false);
    }

    void OnClick()
    {
        // The reset is queued for the next unscaled frame, so click stays true for one frame even
        // when the time scale is zero. A wait that does not poll during that frame misses the
        // click.
        click = true;
        UpdateEx.NextFrameRun((() => { click = false; }), UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled);
    }
}
