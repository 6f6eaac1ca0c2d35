/*
 * Posts the ProloguePassed message once the trigger requirements hold after the player enters
 * camp. Entering camp starts detection after detectingDelay seconds. If detectingDuration is
 * positive, detection also ends at delay plus duration after entry; otherwise it ends when the
 * player exits camp.
 */
using Builtin.Common.Framework;
using MEC;
using Sirenix.Serialization;
using Sirenix.Utilities;
using System.Collections.Generic;
using UnityEngine;

public class ProloguePassedEvent : InteractEvent
{
    [TooltipAttribute("prevent execute order issue")]
    public float detectingDelay = 1;
    public int targetAdvance;
    [TooltipAttribute("0 or minus means detecting in whole time")]
    public float detectingDuration;

    private static bool _showed;

    public override void AssignEventTrigger()
    {
        SceneManagerCamp sceneManagerCMP = GameManager.Instance.SceneManager_CMP;
        if (sceneManagerCMP != null)
        {
            sceneManagerCMP.OnEnterCamp += DelayBeginDetecting;
            // UnassignEventTrigger repeats this same branch, so detectingDuration must not change
            // between assign and unassign or a handler stays attached.
            if (detectingDuration <= 0)
                sceneManagerCMP.OnExitCamp += EndDetecting;
            else sceneManagerCMP.OnEnterCamp += DelayEndDetecting;
        }
    }

    public override void UnassignEventTrigger()
    {
        SceneManagerCamp sceneManagerCMP = GameManager.Instance.SceneManager_CMP;
        if (sceneManagerCMP != null)
        {
            sceneManagerCMP.OnEnterCamp -= DelayBeginDetecting;
            if (detectingDuration <= 0)
                sceneManagerCMP.OnExitCamp -= EndDetecting;
            else sceneManagerCMP.OnEnterCamp -= DelayEndDetecting;
        }
    }

    private void DelayBeginDetecting()
    {
        UpdateEx.DelayRun(detectingDelay, TryBeginDetecting);
    }

    private void DelayEndDetecting()
    {
        // Example: a delay of 1 and a duration of 5 end detection 6 seconds after entry, which
        // leaves a 5-second window.
        UpdateEx.DelayRun(detectingDuration + detectingDelay, EndDetecting);
    }

    public override IEnumerator<float> EventProgression()
    {
        EventMessage<Events.ProloguePassed>.Post(null);

        yield break;
    }
}
