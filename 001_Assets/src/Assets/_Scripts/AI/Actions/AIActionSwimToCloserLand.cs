/*
 * Moves the owner through the sea to a land found by following parentLandInfo up to closerDist
 * times, in phases held by currentPhase. Phase 0 overrides MoveForce, computes enterPos, outPos
 * and outLandPos, and walks a path to enterPos; ActionAfterMove then tweens a jumpIn into the
 * water. Phase 1 swims straight to outPos, and ActionAfterMove tweens a jumpOut whose callback
 * ends the action. ExitAction restores collider, HP slider, phase and MoveForce.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Pathfinding;
using UnityEngine;

public class AIActionSwimToCloserLand : AIActionGoPath
{
    public GameObject fx_waterIn;
    public GameObject fx_waterOut;

    /// <summary>
    /// Number of parentLandInfo steps taken from the nearest land; stepping stops early at a land
    /// with no parent.
    /// </summary>
    public int closerDist = 1;

    public float MoveForceMod = 1;
    /// <summary>
    /// -1 means the original MoveForce has not been saved yet.
    /// </summary>
    protected float orgMoveForce = -1;

    protected Vector3 enterPos;
    protected Vector3 outPos;
    protected Vector3 outLandPos;
    // 0: 入水， 1:出水 2:出水后
    protected int currentPhase = 0;

    public override void BeginAction()
    {
        lastTime = Time.fixedTime;
        canMove = true;
        if (currentPhase == 0)
        {
            // The collider stays off for the whole swim and comes back on only when the jumpOut
            // tween ends or the action exits.
            aiInfo.ownerCollider.enabled = false;
            aiInfo.owner.SetTarget(null);

            if (orgMoveForce <= 0)
            {
                orgMoveForce = aiInfo.owner.MoveForce;
            }
            aiInfo.owner.MoveForce = MoveForceMod;
            
            var rawLand = LandManager.Instance.GetClosestLand(aiInfo.ownerCenter);
            // 被岸上土地吸入 或者 被出生陆地吸入。直接退出
            if(rawLand.id == 1 || rawLand.id == 0){
                isReady = true;
                isDone = true;
            }

            var outLand = rawLand;
            // Example: with closerDist 2, outLand becomes rawLand's parent and then that parent's
            // parent. If a parent is null, outLand stays on the last land reached.
            for (int i = 0; i < closerDist; i++)
            {
                if (outLand.parentLandInfo != null)
                {
                    outLand = outLand.parentLandInfo;
                }
            }

            // enterPos is the sea cell around rawLand nearest the owner. outPos is the sea cell
            // around outLand nearest the same offset from its center, so the swim exits on the
            // matching side.
            enterPos = FindEmptySeaPos(rawLand.CenterPos, aiInfo.owner.transform.position);
            var dir = enterPos - rawLand.CenterPos;
            outPos = FindEmptySeaPos(outLand.CenterPos, outLand.CenterPos + dir);
            // Keeps the owner's offset from its land center. Example: owner at (2,1) from a
            // rawLand center of (0,0), with outLand centered at (5,5), gives (7,6).
            outLandPos = aiInfo.owner.transform.position - rawLand.CenterPos + outLand.CenterPos;
            
            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, enterPos);
            aiInfo.path.nnConstraint.constrainArea = true;
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
            isReady = true;
        }
        else if(currentPhase == 1)
        {
            ovrdAnimName = "swim";
        }
    }

    /// <param name="checkPos">当被陆地吸入，进入陆地时，应该从距离进入点最近的海领域水域进入陆地域</param>
    protected Vector3 FindEmptySeaPos(Vector3 landCenter, Vector3 checkPos)
    {
        List<Vector3> poss = new List<Vector3>();
        // Scans a 9x9 block of offsets from -3 to +5 around landCenter, with z lowered by 3, and
        // keeps only the border. Offsets x -1..+3 with y -2..+3 (i 2..6, j 1..6) are skipped.
        for (int i = 0; i < 9; i++)
        {
            for (int j = 0; j < 9; j++)
            {
                if (i > 1 && i < 7 && j > 0 && j < 7)
                    continue;
                var pos = landCenter - Vector3.one * 3 + new Vector3(i, j);
                // A cell counts as sea when its tag is the Snow layer or -1.
                if (LandManager.Instance.GetCellTag(pos) == (int)ELayer.Snow || LandManager.Instance.GetCellTag(pos) == -1)
                {
                    poss.AddNew(pos);
                }
            }
        }
        if(poss.Count == 0){
            poss.Add(checkPos);
        }
        return poss.OrderBy(p => Vector3.SqrMagnitude(checkPos - p)).First();
    }

    public override void TickAction(float tick)
    {
        if (currentPhase == 0)
        {
            Vector3 dir;

            if (aiInfo.path != null && aiInfo.path.CompleteState == PathCompleteState.Complete && aiInfo.path.vectorPath.Count > 0)
            {
                if (lastPath == null || lastPath != aiInfo.path)
                {
                    currentWaypoint = 0;
                    lastPath = aiInfo?.path;
                }
                while (aiInfo.path.vectorPath.Count > 0)
                {
                    // Check if we are close enough to the next waypoint
                    // If we are, proceed to follow the next waypoint
                    float distToWaypoint = Vector3.SqrMagnitude(aiInfo.ownerCenter - aiInfo.path.vectorPath[currentWaypoint]);
                    // A waypoint counts as passed in any of these cases: it is within
                    // NextWaypointDist; it is the first of three or more points and closer than
                    // about 0.22; the owner lies between it and the next point; or consecutive
                    // segments have a dot product of at least 1.
                    if (distToWaypoint < NextWaypointDist * NextWaypointDist ||
                        (aiInfo.path.vectorPath.Count >= 3 && currentWaypoint == 0 && distToWaypoint < 0.05f) ||
                        (aiInfo.path.vectorPath.Count > currentWaypoint + 1 && Vector2.Dot(aiInfo.path.vectorPath[currentWaypoint] - aiInfo.ownerCenter, aiInfo.path.vectorPath[currentWaypoint + 1] - aiInfo.ownerCenter) < 0) ||
                        (aiInfo.path.vectorPath.Count > currentWaypoint + 1 && currentWaypoint - 1 >= 0 && Vector2.Dot(aiInfo.path.vectorPath[currentWaypoint+1] - aiInfo.path.vectorPath[currentWaypoint], aiInfo.path.vectorPath[currentWaypoint] - aiInfo.path.vectorPath[currentWaypoint - 1]) >= 1)
                    )
                    {
                        if (currentWaypoint + 1 < aiInfo.path.vectorPath.Count)
                        {
                            currentWaypoint++;
                            continue;
                        }
                        else
                        {
                            // Set a status variable to indicate that the agent has reached the end of the path.
                            // You can use this to trigger some special code if your game requires that.
                            if(distToWaypoint <= 0.01f){
                                ActionAfterMove();
                                return;
                            }
                            
                            break;
                        }
                    }
                    // See if there is a next waypoint
                    break;
                }
                targetPos = aiInfo.path.vectorPath[currentWaypoint];
                dir = (targetPos - aiInfo.ownerCenter).normalized;
                if (ActionBeforeMove())
                {
                    return;
                }

                if (canMove)
                {
                    MoveDir(tick);
                }

                if (currentPhase != 1)
                {
                    aiInfo.owner.SetFacing(aiInfo.owner.transform.position.x + dir.x);
                }
                else
                {
                    aiInfo.owner.SetFacing(aiInfo.owner.transform.position.x + 1);
                    aiInfo.owner.transform.right = dir;
                }
                
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.run, ovrdAnimName);
            }
            else if (aiInfo.path != null && aiInfo.path.error)
            {
                // A failed path leaves the owner idle and ends the action without entering the
                // water.
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
                isDone = true;
            }
        }
        else if(currentPhase == 1)
        {
            // Moves the rigidbody straight from enterPos toward outPos at MoveForceMod per second.
            // It stops within about 0.71 units of outPos, or once past it, then snaps to outPos.
            if(Vector3.SqrMagnitude(aiInfo.owner.transform.position - outPos) > 0.5f && Vector3.Dot(outPos - aiInfo.owner.transform.position, outPos - enterPos) > 0)
            {
                Vector3 dir = (outPos - enterPos).normalized;
                aiInfo.ownerRigid.position += (Vector2)(dir * tick * MoveForceMod);
                aiInfo.owner.SetFacing(aiInfo.owner.transform.position.x + 1);
                aiInfo.owner.transform.right = dir;
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.run, ovrdAnimName);
            }
            else
            {
                aiInfo.ownerRigid.position = outPos;
                ActionAfterMove();
            }
        }
    }

    public override void ActionAfterMove()
    {
        if (currentPhase == 0)
        {
            currentPhase = 1;
            // isReady stays false while the jumpIn tween runs and is set again in its callback.
            isReady = false;
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, "jumpIn");
            aiInfo.owner.hpComp.HideSlider = true;
            aiInfo.owner.transform.DOMove(enterPos, 0.9f).OnComplete(() =>
            {
                GameManager.Instance.Spawn(fx_waterIn, aiInfo.owner.transform.position);
                isReady = true;
                // Casting to Vector2 zeroes z, and the Background sorting layer draws the owner
                // behind other sprites while it swims.
                aiInfo.owner.transform.position = (Vector2)aiInfo.owner.transform.position;
                
                aiInfo.ownerSkeleAnim.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingLayerName = "Background";
                aiInfo.ownerSkeleAnim.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = 1;
            });
        }
        else if (currentPhase == 1)
        {
            currentPhase = 2;
            isReady = false;
            aiInfo.ownerSkeleAnim.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingLayerName = "Default";
            aiInfo.ownerSkeleAnim.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = 0;
            aiInfo.owner.transform.rotation = Quaternion.identity;
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, "jumpOut");
            aiInfo.ownerCollider.enabled = false;
            GameManager.Instance.Spawn(fx_waterOut, aiInfo.owner.transform.position);
            // The landing point is the available land position nearest outLandPos. The tween
            // callback ends the action and restores the collider and HP slider.
            aiInfo.owner.transform.DOMove(LandManager.Instance.GetClosestAvailLandPos(outLandPos), 0.9f).OnComplete(() =>
            {
                isReady = true;
                isDone = true;
                aiInfo.ownerCollider.enabled = true;
                aiInfo.owner.transform.position = (Vector2)aiInfo.owner.transform.position;
                aiInfo.owner.hpComp.HideSlider = false;
            });
        }
    }

    public override void ExitAction()
    {
        base.ExitAction();
        aiInfo.ownerCollider.enabled = true;
        aiInfo.owner.hpComp.HideSlider = false;
        currentPhase = 0;
        outPos = enterPos = default;
        aiInfo.owner.MoveForce = orgMoveForce;
        orgMoveForce = -1;
    }
}
