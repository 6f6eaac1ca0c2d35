/*
 * Satisfied when no focus panel is open and none has been open for at least duration seconds of
 * Time.time. The first check counts the active focus panels and subscribes to UIPanel's focus
 * events, which keep that count current from then on. noFocusTimestamp records when the count last
 * fell to zero.
 */
using System.Linq;
using Framework.UIKit;
using UnityEngine;

public class RequireNoFocusPanel : InteractEventRequirement
{
    public float duration;
    bool setup;
    private int focusPanelCount;
    private float noFocusTimestamp;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        if (!setup)
        {
            focusPanelCount = UIManager.Instance.ActiveUIPanelList.Count(p => p.bFocus);
            UIPanel.OnFocusPanelActivate += OnFocusPanelActivate;
            UIPanel.OnFocusPanelDeactivate += OnFocusPanelDeactivate;
            setup = true;
        }

        // noFocusTimestamp stays 0 until a closing focus panel leaves none open, so the check
        // fails until that has happened at least once.
        return focusPanelCount == 0 && noFocusTimestamp != 0 && Time.time - noFocusTimestamp >= duration;
    }
    
    void OnFocusPanelActivate()
    {
        focusPanelCount++;
    }

    void OnFocusPanelDeactivate()
    {
        focusPanelCount--;
        if (focusPanelCount == 0)
            noFocusTimestamp = Time.time;
    }
}
