/*
 * Sends the owner to the ruin recorded for the nearest land and plays the dig animation there.
 * When the animation completes, the land's ruin entry is cleared and the ruin is despawned. With
 * no ruin recorded the action finishes at once. Without a skeleton or a dig animation it falls
 * back to the base after-move handling.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionGoToDigRuin : AIActionGoPath
{
    protected Transform target;
    protected FLandInfo onLand;

    public string AnimationName = "dig";

    public override void BeginAction()
    {
        onLand = LandManager.Instance.GetClosestLand(aiInfo.ownerCenter);
        // AIActionSearchRuin stores null for a land searched without finding a ruin, which leads
        // to the else branch below.
        target = GameManager.Instance.SceneManager_TD.RuinOnLandDict[onLand];

        if (target)
        {
            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter,
                  target.GetCenter());

            aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
            if (aiInfo.ownerSkeleAnim)
            {
                aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
            }
            lastTime = Time.fixedTime;
            canMove = true;
            isReady = true;
        } else
        {
            isReady = true;
            isDone = true;
            return;
        }
    }

    public override void ActionAfterMove()
    {
        aiInfo.owner.SetFacing(target.position.x);

        if(aiInfo.ownerSkeleAnim 
            && aiInfo.ownerSkeleAnim.Skeleton.Data.FindAnimation(AnimationName) != null)
        {
            // The body-state check keeps repeated after-move calls from restarting the dig.
            // Unsubscribing before subscribing keeps a single Complete handler.
            if(aiInfo.owner.GetBodyState() != AIController.EAIBodyState.anim)
            {
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
                aiInfo.ownerSkeleAnim.AnimationState.Complete
                    -= AnimationState_Complete;
                aiInfo.ownerSkeleAnim.AnimationState.Complete
                   += AnimationState_Complete;
            }
        }
        else
        {
            base.ActionAfterMove();
        }
    }

    protected virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == AnimationName)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Complete
                -= AnimationState_Complete;

            // The entry is set to null rather than removed, so the land stays marked as searched.
            GameManager.Instance.SceneManager_TD.RuinOnLandDict[onLand] = null;
            GameManager.Instance.Despawn(target);
            isDone = true;
        }
    }
}
