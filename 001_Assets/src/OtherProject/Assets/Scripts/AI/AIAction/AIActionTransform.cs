/*
 * Switches the owner between its normal and transformed forms while AnimName plays. BeginAction
 * subscribes to the owner's Spine events and ExitAction unsubscribes, so the two calls must pair
 * up. Transform sets bTransformer to !bRestore and swaps the idle, run and die animation names and
 * the armor. With Spine, a "shoot" event applies it, and completion of AnimName applies it if
 * still pending and then ends the action. With an Animator, TickAction only ends the action when
 * AnimName finishes and does not call Transform.
 */
using DG.Tweening.Plugins.Options;
using Spine;
using UnityEngine;

/// <summary>
/// 变身
/// </summary>
public class AIActionTransform : AIAction
{
    public bool bRestore = false;
    public string AnimName;
    public string ovrdIdleAnimName;
    public string ovrdRunAnimName;
    public string ovrdDieAnimName;
    public float ovrdArmor;
    public override void BeginAction()
    {
        base.BeginAction();
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.attack, AnimName);
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
            aiInfo.ownerSkeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
    }

    public override void TickAction(float tick)
    {
        if (aiInfo.ownerAnimator)
        {
            AnimatorStateInfo state = aiInfo.ownerAnimator.GetCurrentAnimatorStateInfo(0);
            if (state.normalizedTime >= 1 && state.IsName(AnimName))
            {
                isDone = true;
            }
        }
    }

    public virtual void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
        // No animation name is checked here, so any "shoot" event from the owner's skeleton
        // triggers the change while subscribed.
        if (e.Data.Name == "shoot")
        {
            Transform();
        }
    }
    public virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (aiInfo.ownerSkeleAnim && trackEntry.Animation.Name == AnimName)
        {
            // Applies the change only if it is still pending. For example, with bRestore false,
            // bTransformer false means the change has not happened yet; if the shoot event already
            // set it to true, this is skipped.
            if (aiInfo.owner.bTransformer == bRestore)
            {
                Transform();
            }
            isDone = true;
        }
    }

    public virtual void Transform()
    {
        aiInfo.owner.bTransformer = !bRestore;
        aiInfo.owner.IdleAnimName = ovrdIdleAnimName;
        aiInfo.owner.RunAnimName = ovrdRunAnimName;
        aiInfo.owner.DieAnimName = ovrdDieAnimName;
        // Requires an HPComponent on the owner.
        aiInfo.owner.GetComponent<HPComponent>().Armor = ovrdArmor;
    }

    public override void ExitAction()
    {
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event -= AnimationState_Event;
            aiInfo.ownerSkeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
        base.ExitAction();
    }
}
