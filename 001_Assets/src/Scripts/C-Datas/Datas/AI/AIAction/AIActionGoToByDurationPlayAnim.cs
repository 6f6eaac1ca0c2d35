/*
 * Walks the owner to target so that the trip takes about duration seconds, then faces target and
 * switches to playing animName. The original MoveForce is saved on start and restored on exit.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionGoToByDurationPlayAnim : AIActionGoPath
{
    [HideInInspector]
    public Transform target;
    public float duration = 2f;
    public string animName;

    float MoveForceMod = 1f;
    private float orgMoveForce = -1f;

    public override void BeginAction()
    {
        // Captured only while unset (-1), so a restart before ExitAction keeps the first value
        // rather than an already modified force.
        if (orgMoveForce <= 0f)
        {
            orgMoveForce = aiInfo.owner.MoveForce;
        }

        aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, target.GetCenter(), (p) => 
        {
            // Runs once the path is computed. Example: a 6-unit path with duration 2 sets
            // MoveForce to 3.
            MoveForceMod = p.GetTotalLength() / duration;
            aiInfo.owner.MoveForce = MoveForceMod;
        });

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

        aiInfo.owner.SetFacing(target.position.x);
        aiInfo.owner.SetCurrentAction(new AIActionPlayAnim { AnimationName = animName });
        base.ActionAfterMove();
    }

    public override void ExitAction()
    {
        aiInfo.owner.MoveForce = orgMoveForce;
        orgMoveForce = -1f;
        base.ExitAction();
    }
}
