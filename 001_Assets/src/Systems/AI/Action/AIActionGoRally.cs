/*
 * Sends the unit to its rally point and, when the way is shut, to a blocking barrier on layer 23
 * instead. BeginAction tests reachability on the A* graph and keeps lastBarrier as the destination
 * until the rally point becomes reachable or moves. The current path is reused while
 * enemy.buildVersion matches BuildManager and DeviatePathCheck fails. With bIgnoreBarrier, an
 * unreachable goal is searched synchronously on ConstrainableGraphMask to find the next barrier
 * across the route.
 */
using Framework.Physics;
using Pathfinding;
using Spine;
using UnityEngine;

public class AIActionGoRally : AIActionGoPath
{
    /// <summary>
    /// Bit mask for layer 23 only; linecasts against it find barriers lying on path segments.
    /// </summary>
    private const int BarrierLayerMask = 1 << 23;
    private const int ConstrainableGraphMask = 2;

    public bool bIgnoreBarrier = false;
    protected Transform lastBarrier;
    protected Vector3 lastRallyPoint;

    public override void BeginAction()
    {
        var rallyPoint = aiInfo.owner.GetRallyPoint();
        var ownerNode = AstarPath.active.GetNearest(aiInfo.ownerCenter, NNConstraint.Default).node;
        var endNode = AstarPath.active.GetNearest(rallyPoint, NNConstraint.Default).node;
        // A move of more than 0.1 units (squared 0.01) also counts as a new rally point and
        // discards the barrier chosen for the old one.
        if (PathUtilities.IsPathPossible(ownerNode, endNode) || Vector3.SqrMagnitude(lastRallyPoint - rallyPoint) > 0.01f)
        {
            lastBarrier = null;
            lastRallyPoint = rallyPoint;
        }

        if (lastBarrier)
        {
            endNode = AstarPath.active.GetNearest(lastBarrier.GetCenter(), NNConstraint.Default).node;
            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, lastBarrier.GetCenter());
        }
        else
        {
            // Reuse case: the world has not been rebuilt since this path was made and the unit is
            // still on it; only a barrier across one of its segments forces a new path to the
            // rally point.
            if (enemy && enemy.buildVersion == BuildManager.Instance.buildVersion &&
                !DeviatePathCheck())
            {
                if (aiInfo.path.vectorPath.Count >= 2)
                {
                    for (var nodeIndex = aiInfo.path.vectorPath.Count - 1; nodeIndex >= 1; nodeIndex--)
                    {
                        var path = EasyPhysics.Linecast(aiInfo.path.vectorPath[nodeIndex],
                            aiInfo.path.vectorPath[nodeIndex - 1], BarrierLayerMask);

                        if (path)
                        {
                            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, rallyPoint);
                            if (enemy)
                            {
                                enemy.buildVersion = BuildManager.Instance.buildVersion;
                            }
                            aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
                            aiInfo.ownerSeeker.StartPath(aiInfo.path);
                            break;
                        }
                    }
                }

                if (aiInfo.ownerSkeleAnim)
                {
                    aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
                }

                exctEachFrame = true;
                lastTime = Time.fixedTime;
                canMove = true;
                isReady = true;

                // Returns early, so the bIgnoreBarrier search below never runs for a reused path.
                return;
            }

            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, rallyPoint);
            if (enemy)
            {
                enemy.buildVersion = BuildManager.Instance.buildVersion;
            }
        }

        aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
        // endNode is the barrier's node when lastBarrier is set, so this then asks whether even
        // the barrier is unreachable.
        if (bIgnoreBarrier && !PathUtilities.IsPathPossible(ownerNode, endNode))
        {
            aiInfo.ownerSeeker.StartPath(aiInfo.path, null, ConstrainableGraphMask);
            // Blocks until done because the barrier scan below reads vectorPath at once; the first
            // barrier from the goal end that differs from lastBarrier becomes the next
            // destination.
            aiInfo.path.BlockUntilCalculated();
            if (aiInfo.path.vectorPath.Count >= 2)
            {
                for (var nodeIndex = aiInfo.path.vectorPath.Count - 1; nodeIndex >= 1; nodeIndex--)
                {
                    var path = EasyPhysics.Linecast(aiInfo.path.vectorPath[nodeIndex],
                        aiInfo.path.vectorPath[nodeIndex - 1], BarrierLayerMask);

                    if (path && path.collider.transform != lastBarrier)
                    {
                        lastBarrier = path.collider.transform;
                        break;
                    }
                }
            }
        }
        else if (aiInfo.path != null && aiInfo.path.PipelineState == PathState.Created)
        {
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
        }

        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }

        exctEachFrame = true;
        lastTime = Time.fixedTime;
        canMove = true;
        isReady = true;
    }
}
