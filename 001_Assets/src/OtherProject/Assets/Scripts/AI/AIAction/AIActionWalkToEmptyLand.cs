/*
 * Walks the owner to the available land spot closest to spawnPos, which is recorded on the first
 * begin as the owner's position. The path is started only when the owner's centre is on an
 * available walk position. ExitAction faces the owner toward spawnPos and clears it, so the next
 * run records a fresh spawn.
 */
using Pathfinding;
using UnityEngine;

/// <summary>
/// 走到空地
/// </summary>
public class AIActionWalkToEmptyLand : AIActionGoPath
{
    public Vector3 spawnPos;
    public bool bTotalEmpty;
    public override void BeginAction()
    {
        if (spawnPos == default(Vector3))
        {
            spawnPos = aiInfo.owner.transform.position;
        }

        if (LandManager.Instance.IsAvailWalkPos(aiInfo.ownerCenter))
        {
            Vector3 tarPos = LandManager.Instance.GetClosestAvailLandPos(spawnPos, bTotalEmpty);
            // The goal is raised by 0.5 units above the land position.
            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, tarPos + Vector3.up * 0.5f, null);
            aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
            if (aiInfo.ownerSkeleAnim)
            {
                aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
            }
            lastTime = Time.fixedTime;
            // These fields stand in for the base begin, which is not called here.
            canMove = true;
            isReady = true;
        }
    }

    public override void ExitAction()
    {
        base.ExitAction();
        aiInfo.owner.SetFacing(spawnPos.x);
        spawnPos = default(Vector3);
    }
}
