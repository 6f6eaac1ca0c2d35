/*
 * Turns the spine attack into a looping animation that ends after a fixed time rather than when
 * the animation completes. Completion is decided each tick by comparing the time since BeginAction
 * with loopInterval plus an offset that subclasses may change.
 */
using UnityEngine;
using Spine;
using Event = Spine.Event;

public class AIActionSpineAttackLoop : AIActionSpineAttack
{
    public float loopInterval = 1f;
    /// <summary>
    /// Added to loopInterval; subclasses adjust it from buffs.
    /// </summary>
    protected float loopIntervalOffset=0f;

    private float actionBeginTimestamp = default;

    public override void BeginAction()
    {
        // Set before base.BeginAction so the base starts the animation looping.
        loopAnim = true;
        actionBeginTimestamp = Time.time;
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        base.TickAction(tick);

        // Runs after the base tick and overwrites isDone, so only the elapsed time decides
        // completion; e.g. interval 1 with offset 0.5 ends after 1.5 seconds.
        if (Time.time - actionBeginTimestamp > loopInterval + loopIntervalOffset)
        {
            isDone = true;
        }
        else
        {
            isDone = false;
        }
    }

    /// <summary>
    /// Ignores animation completion so a finished cycle does not end the action.
    /// </summary>
    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        return;
    }

}
