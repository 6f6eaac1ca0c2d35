/*
 * Passes when the target, and every additional locked target, lies inside the owner's search
 * range; a missing or dead target clears the owner's target and fails.
 */
using UnityEngine;

/// <summary>
/// 判断AI的目标是否在完全索敌距离内
/// </summary>
public class AIRequireTargetInMaxSearchRange : AIRequirement
{
    protected override bool IsSatisfied()
    {
        if (aiInfo.target == null || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = false;
        }
        else
        {
            // The size is zero when the target has no Collider2D, so it is tested as a point.
            var size = aiInfo.target.GetComponent<Collider2D>()
                ? aiInfo.target.GetComponent<Collider2D>().bounds.size
                : Vector3.zero;
            val = aiInfo.owner.InsideSearchRange(aiInfo.targetCenter, size);
            if (aiInfo.additionalTargets != null)
            {
                foreach (var lockInfo in aiInfo.additionalTargets)
                {
                    // Each additional target is tested with the main target's collider size, and
                    // any one outside the range fails the whole check; a null list leaves only the
                    // main target.
                    val = val && aiInfo.owner.InsideSearchRange(lockInfo.transform.GetCenter(), size);
                }
            }
        }

        return base.IsSatisfied();
    }
}
