/*
 * When the Spine attack animation (AnimationName or "atk") completes, sets the owner to idle and
 * kills it through its HPComponent. The base completion handler is not called.
 */
using Spine;
using UnityEngine;

/// <summary>
/// 单次攻击Spine类--会销毁自身
/// </summary>
public class AIActionSpineAttackOnce : AIActionSpineAttack
{
    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (aiInfo != null && aiInfo.owner && aiInfo.ownerSkeleAnim)
        {
            if (trackEntry.Animation.Name == AnimationName || trackEntry.Animation.Name == "atk")
            {
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
                aiInfo.owner.GetComponent<HPComponent>().InstantKill(false);
            }
        }
    }
}
