/*
 * Paths a unit toward its target or rally point and, once the path is done, makes the first
 * obstacle across it the new target. BeginAction starts the multi-target search. TickAction turns
 * a failed search into a retry with area constraint on ConstrainableGraphMask. ActionBeforeMove
 * scans the result and ends the action. failedTargetList and bCanHitBuilding carry over between
 * runs until refreashPathTime passes.
 */
using Framework.Physics;
using Pathfinding;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class AIActionClearPath : AIActionGoPath
{
    private const int DefaultGraphMask = 16;
    private const int ConstrainableGraphMask = 2;

    /// <summary>
    /// Targets already tried; the path scan skips obstacles in this list and falls back to its last
    /// entry.
    /// </summary>
    protected List<Transform> failedTargetList = new List<Transform>();
    
    protected bool bCanHitBuilding = false;
    public override void BeginAction()
    {
        if (failedTargetList == null)
            failedTargetList = new List<Transform>();

        // Both memories expire together, so the constrained retry lasts only until
        // refreashPathTime seconds after the last start.
        if (Time.fixedTime - lastTime >= refreashPathTime)
        {
            failedTargetList.Clear();
            bCanHitBuilding = false;
        }

        if (aiInfo.target && aiInfo.target.IsAlive())
        {
            failedTargetList.AddNew(aiInfo.target.transform);
            aiInfo.path = MultiTargetPath.Construct(aiInfo.ownerCenter, PathFindingUtility.GetTargetMultiCloseEndPos(aiInfo.ownerCenter, aiInfo.target.transform));
            (aiInfo.path as MultiTargetPath).pathsForAll = false;
        }
        else
        {
            aiInfo.path = MultiTargetPath.Construct(aiInfo.ownerCenter, PathFindingUtility.GetTargetMultiCloseEndPos(aiInfo.ownerCenter, aiInfo.owner.GetRallyPoint()));
            (aiInfo.path as MultiTargetPath).pathsForAll = false;
        }

        if (aiInfo.path != null && aiInfo.path.PipelineState == PathState.Created)
        {
            aiInfo.path.nnConstraint.constrainArea = bCanHitBuilding;
            if (!bCanHitBuilding)
            {
                aiInfo.ownerSeeker.StartPath(aiInfo.path, null, DefaultGraphMask);
            }
            else
            {
                aiInfo.ownerSeeker.StartPath(aiInfo.path, null, ConstrainableGraphMask);
            }
        }

        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }

        lastTime = Time.fixedTime;
        canMove = true;
        isReady = true;
    }

    public override void TickAction(float tick)
    {
        // An error on the default graph drops the path and marks the retry; a second error after
        // that is left to the base.
        if (!bCanHitBuilding && aiInfo.path != null && aiInfo.path.CompleteState == PathCompleteState.Error)
        {
            aiInfo.path = null;
            bCanHitBuilding = true;
            isReady = false;
        }
        base.TickAction(tick);
    }

    public override bool ActionBeforeMove()
    {
        if(aiInfo.path == null || aiInfo.path.CompleteState != PathCompleteState.Complete)
        {
            return base.ActionBeforeMove();
        }

        Collider2D bLandmine = null;
        var updateFreqMod = GameManager.Instance.frameSkipCount * 2;
        // Runs only on this owner's turn: frameSkipCount 2 gives modulus 4, so updateId 7 scans
        // when fixedFrameCount % 4 is 3.
        if (GameManager.Instance.fixedFrameCount % updateFreqMod == aiInfo.owner.updateId % updateFreqMod && aiInfo.path.vectorPath.Count >= 2)
        {
            // Walks segments from goal to start; a hit not in failedTargetList stops the walk, and
            // every other step resets the candidate to the list's last entry or null.
            for (var nodeIndex = aiInfo.path.vectorPath.Count - 1; nodeIndex >= 1; nodeIndex--)
            {
                bLandmine = EasyPhysics.Linecast(aiInfo.path.vectorPath[nodeIndex], aiInfo.path.vectorPath[nodeIndex - 1], aiInfo.owner.BlockLayers).collider;

                if (bLandmine && !failedTargetList.Contains(bLandmine.transform))
                {
                    break;
                }
                if (failedTargetList.Count > 0)
                {
                    bLandmine = failedTargetList.Last().GetComponent<Collider2D>();
                }
                else
                {
                    bLandmine = null;
                }
            }
        }
        
        if (bLandmine)
        {
            aiInfo.target = bLandmine.transform.GetComponentInParent<HPComponent>(true);
        }

        // The action ends after one pass; off-turn frames end it with the target unchanged.
        aiInfo.path = null;
        isDone = true;
        return true;
    }
}
