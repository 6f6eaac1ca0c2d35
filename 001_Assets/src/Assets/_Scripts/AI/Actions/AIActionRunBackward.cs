/*
 * Sends the owner along a path back to its spawn position raised by 0.5. It reuses the
 * GoToRandomPos timing, so the action ends after duration seconds. When bFaceOpposite is set,
 * facing is overridden after each base tick toward the x one localScale.x behind the owner.
 */
using Pathfinding;
using Spine;
using UnityEngine;

public class AIActionRunBackward : AIActionGoToRandomPos
{
    public bool bFaceOpposite;
    public override void BeginAction()
    {
        if (lastDir == -1)
        {
            lastDir = Random.Range(0, 4);
        }
        else
        {
            lastDir = ++lastDir % 4;
        }
        Vector3 outPos = aiInfo.owner.spawnPos + Vector3.up*.5f;
        aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, outPos);
        aiInfo.path.nnConstraint.constrainArea = true;
        aiInfo.ownerSeeker.StartPath(aiInfo.path);
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }
        if (beginTime <= 0f)
        {
            beginTime = Time.fixedTime;
        }

        lastTime = Time.fixedTime;
        canMove = true;
        isReady = true;
    }
    public override void TickAction(float tick)
    {
        base.TickAction(tick);
        if(bFaceOpposite)
        aiInfo.owner.SetFacing(aiInfo.owner.transform.position.x - aiInfo.owner.transform.localScale.x);
    }
}
