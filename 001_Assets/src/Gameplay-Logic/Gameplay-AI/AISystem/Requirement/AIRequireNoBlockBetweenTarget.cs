/*
 * Checks whether anything in the move-blocking layers lies between the owner and its target, and
 * treats targets that are very close or touching as unblocked. The box test runs only on even
 * frames, and odd frames return the previous val. A missing or dead target clears the owner's
 * target and fails the check.
 */
using Framework.Physics;
using UnityEngine;
/// <summary>
/// 判断AI和目标之间有没有阻挡（用于近战）
/// </summary>
public class AIRequireNoBlockBetweenTarget : AIRequirement
{
    protected override bool IsSatisfied()
    {
        if (aiInfo.target == null || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = false;
        }
        else if (Time.frameCount % 2 == 0)
        {
            Collider2D blocker = null;
            var distance = aiInfo.targetCenter - aiInfo.ownerCenter;
            // The box is centered at the midpoint, is 0.5 wide and as long as the owner–target
            // distance, and is rotated so its long side follows the line to the target.
            var results = EasyPhysics.OverlapBoxAll(
                aiInfo.ownerCenter + distance * 0.5f,
                new Vector2(0.5f, distance.magnitude),
                Vector2.SignedAngle(Vector3.up, distance.normalized),
                LandManager.Instance.BlockMoveLayer);
            foreach (var col in results)
            {
                // Skips the home base, the owner, the target, and any collider within 0.1 units of
                // the target (squared 0.01), so the target's own parts don't count as blockers.
                if (col != null && col.transform != HomeBaseController.Instance.transform &&
                    col.transform && col.transform != aiInfo.owner.transform &&
                    col.transform != aiInfo.target.transform &&
                    Vector3.SqrMagnitude(col.transform.position - aiInfo.target.transform.position) > 0.01f)
                {
                    blocker = col;
                    break;
                }
            }

            EasyPhysics.Release(results);
            // A squared distance under 2, about 1.41 units, passes even when a blocker exists.
            val = !blocker || distance.sqrMagnitude < 2f;

            if (aiInfo.target.GetComponent<Collider2D>() && aiInfo.ownerCollider)
            {
                // Colliders less than 0.5 apart pass whatever the blocker test found.
                if (aiInfo.target.GetComponent<Collider2D>().Distance(aiInfo.ownerCollider).distance < 0.5f)
                {
                    val = true;
                }
            }
            
        }

        return base.IsSatisfied();
    }
}
