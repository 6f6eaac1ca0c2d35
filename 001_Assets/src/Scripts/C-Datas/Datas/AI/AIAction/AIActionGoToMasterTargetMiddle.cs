/*
 * Moves the owner to a point 40% of the way from its master's center toward the current target,
 * then stops its rigidbody. Example: a master at (0,0) and a target at (10,0) give (4,0). Without
 * a living target no path is started, but the action still becomes ready and movable.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionGoToMasterTargetMiddle : AIActionGoPath
{

    public override void BeginAction()
    {
        if (aiInfo.target && aiInfo.target.IsAlive())
        {
            var dir = aiInfo.targetCenter - aiInfo.ownerSSv.master.transform.GetCenter();
            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter,
            aiInfo.ownerSSv.master.transform.GetCenter() + dir * 0.4f);
            aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
        }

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
        aiInfo.ownerRigid.velocity = Vector2.zero;
        base.ActionAfterMove();
    }
}
