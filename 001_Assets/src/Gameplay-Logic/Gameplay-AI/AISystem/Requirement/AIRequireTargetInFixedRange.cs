/*
 * Passes when the live target's pivot lies inside a square of half-width range around the center
 * of the owner's attack bound; a missing or dead target clears the owner's target.
 */
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// 判断AI的目标是否在固定范围内
/// </summary>
public class AIRequireTargetInFixedRange : AIRequirement
{
    public float range;

    protected override bool IsSatisfied()
    {
        if(aiInfo.target == null || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = false;
        }
        else
        {
            // range 3 makes a 6 by 6 square, and the target's collider size is ignored here.
            var ownerBounds = new Bounds(
                aiInfo.owner.GetAtkBound().center,
                2f * range * Vector2.one);
            val = ownerBounds.Contains(aiInfo.target.transform.position);
        }

        return base.IsSatisfied();
    }
}
