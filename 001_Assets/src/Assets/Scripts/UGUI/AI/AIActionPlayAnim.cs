/*
 * Animation actions for the owner's body. The file covers random Spine playback speed, freezing on
 * one frame, one-shot or looping playback with a timeout, periodic replays bounded by maxDuration,
 * and a variant that invokes a callback on a named Spine event. PlayAnim subscribes to the
 * skeleton's Event and Complete on begin and unsubscribes on exit. It routes both through private
 * wrappers that mark aiInfo dirty before calling overridable hooks. Completion comes from an
 * Animator state ending, a Spine Complete event or an elapsed-time check against Time.fixedTime.
 */
using Framework.Physics;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using Event = Spine.Event;
public class AIActionSetAnimTimeScaleRandomly : AIAction
{
    public float minTimeScale;
    public float maxTimeScale;
    
    public override void BeginAction()
    {
        // Unity's float Random.Range includes both ends. For example, min 0.8 and max 1.2 give a
        // time scale between 0.8 and 1.2.
        aiInfo.ownerSkeleAnim.timeScale = UnityEngine.Random.Range(minTimeScale, maxTimeScale);
        base.BeginAction();
    }
}
public class AIActionFreezeAnim : AIAction
{
    public string AnimationName = AIController.EAIBodyState.idle.ToString();
    /// <summary>
    /// Fraction of the clip's duration to hold. For example, 0.5 of a 2 s clip freezes at 1 s.
    /// </summary>
    public float freezeFramePctg;

    public override void BeginAction()
    {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
        var len = aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0).Animation.Duration;
        // Seeks track 0 to the frame and stops it with TimeScale 0. Apply and Update(0) then pose
        // the skeleton on that frame at once, without waiting for the next update.
        aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0).TrackTime = freezeFramePctg * len;
        aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0).TimeScale = 0;
        aiInfo.ownerSkeleAnim.AnimationState.Apply(aiInfo.ownerSkeleAnim.skeleton);
        aiInfo.ownerSkeleAnim.Update(0f);
        base.BeginAction();
    }
}
public class AIActionPlayAnim : AIAction
{
    public AIActionPlayAnim()
    {
    }

    public string AnimationName = AIController.EAIBodyState.idle.ToString();
    public bool bLoop;
    public bool bResetAnim = true;
    public float Interval = 0.5f;
    protected float lastTime;

    public override void BeginAction()
    {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim
                .AnimationState.Event += AnimationState_EventBox;
            aiInfo.ownerSkeleAnim
                .AnimationState.Complete += AnimationState_CompleteBox;
            // A non-positive Interval is replaced by the current track's AnimationTime plus 3
            // seconds. The field itself is overwritten, so later begins keep that value.
            if (Interval <= 0)
                Interval = aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0).AnimationTime + 3;
            aiInfo.ownerSkeleAnim.Update(0f);
        }

        lastTime = Time.fixedTime;
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        if (aiInfo.ownerAnimator)
        {
            var aStateInfo = aiInfo.ownerAnimator.GetCurrentAnimatorStateInfo(0);
            // Only a non-looping Animator state named AnimationName finishes here. Spine
            // completion arrives through the Complete event instead.
            if (aStateInfo.normalizedTime >= 1 && aStateInfo.IsName(AnimationName) && !bLoop)
                isDone = true;
        }

        // Timeout for every path. For example, with Interval 0.5 and a begin at fixedTime 3.0, the
        // action is done on the first tick after 3.5.
        if (Time.fixedTime - lastTime > Interval) isDone = true;
    }

    public override void ExitAction()
    {
        base.ExitAction();
        if (aiInfo == null)
            return;

        if (aiInfo.ownerSkeleAnim)
        {
            // Returning to idle happens only for skeleton owners with bResetAnim set.
            if (bResetAnim)
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
            aiInfo.ownerSkeleAnim
                .AnimationState.Event -= AnimationState_EventBox;
            aiInfo.ownerSkeleAnim
                .AnimationState.Complete -= AnimationState_CompleteBox;
        }
    }

    private void AnimationState_EventBox(TrackEntry trackEntry, Event e)
    {
        // Marks aiInfo dirty before any override runs, so subclasses that replace the hooks still
        // keep the dirty marking.
        aiInfo.SetDirty();
        AnimationState_Event(trackEntry, e);
    }

    protected virtual void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        return;
    }

    private void AnimationState_CompleteBox(TrackEntry trackEntry)
    {
        aiInfo.SetDirty();
        AnimationState_Complete(trackEntry);
    }

    protected virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (aiInfo.ownerSkeleAnim)
            if (trackEntry.Animation.Name == AnimationName)
            {
                // A looping clip is restarted and the action stays running. Without looping, the
                // clip's end finishes the action.
                if (bLoop)
                {
                    aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
                    return;
                }

                isDone = true;
            }
    }
}
public class AIActionPlayAnimLoop : AIAction
{
    public string AnimationName = AIController.EAIBodyState.idle.ToString();
    public float Interval = 2f;
    public float maxDuration = 999f;
    protected float lastTime;
    private int _loopTimes;
    private float animDuration;
    private float animInterval;
    
    public override void BeginAction()
    {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
        if (aiInfo.ownerSkeleAnim)
        {   
            var anim= aiInfo.ownerSkeleAnim.AnimationState;
            animDuration = anim.GetCurrent(0).AnimationTime;
            aiInfo.ownerSkeleAnim.Update(0f);
        } else if (aiInfo.ownerAnimator)
        {
            animDuration = aiInfo.ownerAnimator.GetCurrentAnimatorStateInfo(0).length;
        }

        // Period between replays. For example, a 1 s clip with Interval 2 gives animInterval 3, so
        // SetBodyState(anim) is called again once elapsed time passes 0, 3, 6 and so on.
        animInterval= animDuration + Interval;
        _loopTimes = 0;
        lastTime = Time.fixedTime;
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        if (aiInfo.ownerSkeleAnim)
        {
            // The owner drops back to idle as soon as the current play finishes, and waits there
            // until the next replay time.
            if (aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0).IsComplete)
            {
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
            }
        }
        else if (aiInfo.ownerAnimator)
        {
            var aStateInfo=aiInfo.ownerAnimator.GetCurrentAnimatorStateInfo(0);
            if (aStateInfo.normalizedTime >= 1 && aStateInfo.IsName(AnimationName))
            {
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
            }
        }

        // _loopTimes counts replays, so each replay waits for the next multiple of animInterval.
        // When animInterval is 0, this holds on every tick once any time has elapsed.
        if (Time.fixedTime - lastTime > animInterval * _loopTimes)
        {
            _loopTimes++;
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
        }
        
        // maxDuration is the only end condition here. The default of 999 seconds keeps the loop
        // running almost indefinitely.
        if (Time.fixedTime - lastTime > maxDuration)
        {
            isDone = true;
        }
    }

    public override void ExitAction()
    {
        base.ExitAction();
        if (aiInfo == null)
            return;

        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
        }
    }
}
public class AIActionPlayAnimWithEvent : AIActionPlayAnim
{
    public string eventName;
    /// <summary>
    /// Assigned from code rather than the Inspector. It is invoked only for events named eventName
    /// on a track playing AnimationName, and nothing happens when it is unset.
    /// </summary>
    [HideInInspector] public UnityAction animEvent;

    protected override void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        if (trackEntry.Animation.Name == AnimationName && e.Data.Name == eventName) animEvent?.Invoke();
    }
}
