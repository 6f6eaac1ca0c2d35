/*
 * Walks the owner to land positions one step away, in rotating directions, until duration seconds
 * of fixed time have passed since the first BeginAction. Each BeginAction starts a new path, and
 * ActionAfterMove clears isReady when it ends. ExitAction resets the start time and the direction.
 */
using DG.Tweening;
using Pathfinding;
using Spine;
using UnityEngine;

public class AIActionGoToRandomPos : AIActionGoPath
{
    public float duration = 0;
    protected float beginTime = 0;
    protected int lastDir = -1;
    public override void BeginAction()
    {
        // The first call picks direction 0–3 at random; later calls step to the next one, wrapping
        // 3 to 0.
        if (lastDir == -1)
        {
            lastDir = Random.Range(0, 4);
        }
        else
        {
            lastDir = ++lastDir % 4;
        }
        var outPos = Vector3.zero;
        outPos = aiInfo.owner.transform.position + GameManager.Instance.FourDir[lastDir];
        outPos = LandManager.Instance.GetClosestAvailLandPos(outPos) + Vector3.up * 0.5f;
        aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, outPos);
        aiInfo.path.nnConstraint.constrainArea = true;
        aiInfo.ownerSeeker.StartPath(aiInfo.path);
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }
        
        // Set only while unset, so duration spans repeated BeginAction calls until ExitAction.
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
        if(Time.fixedTime - beginTime >= duration){
            isDone = true;
            return;
        }
        base.TickAction(tick);
    }

    public override void ActionAfterMove()
    {
        isReady = false;
    }   

    public override void ExitAction()
    {
        beginTime = 0;
        lastDir = -1;
        base.ExitAction();
    }
}
