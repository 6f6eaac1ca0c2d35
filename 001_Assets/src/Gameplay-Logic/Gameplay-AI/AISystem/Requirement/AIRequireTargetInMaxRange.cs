/*
 * Passes the decision to the owner's InsideAtkRange, using the target's center and collider size;
 * a missing or dead target clears the owner's target and fails.
 */
using UnityEngine;

/// <summary>
/// 判断AI的目标是否在热血上近战距离内
/// </summary>
public class AIRequireTargetInMaxRange : AIRequirement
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
            // A target without a Collider2D is tested as a point.
            val = aiInfo.owner.InsideAtkRange(aiInfo.targetCenter,
                aiInfo.target.TryGetComponent<Collider2D>(out var col) ? col.bounds.size : Vector3.zero);
        }

        return base.IsSatisfied();
    }
}
