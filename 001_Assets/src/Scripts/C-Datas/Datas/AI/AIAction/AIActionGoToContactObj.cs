/*
 * Walks the owner to the entrance of the contactable object, then idles and calls Contact on it
 * with the owner before the base after-move handling.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionGoToContactObj : AIActionGoPath
{
    [HideInInspector]
    public Contactable obj;

    public override void BeginAction()
    {
        // obj must be assigned before the action begins, because its entrance position is read
        // here.
        aiInfo.path = ABPath.Construct(aiInfo.ownerCenter,
                 obj.entrance.position);

        aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
        aiInfo.ownerSeeker.StartPath(aiInfo.path);
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }
        lastTime = Time.fixedTime;
        canMove = true;
        isReady = true;
    }

    public override void ActionAfterMove()
    {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
        obj.Contact(aiInfo.owner);
        base.ActionAfterMove();
    }
}
