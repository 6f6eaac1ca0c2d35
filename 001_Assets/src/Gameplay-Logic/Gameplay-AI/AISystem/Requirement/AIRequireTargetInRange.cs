/*
 * Passes when a square around the center of the attack bound overlaps the live target's collider
 * bounds; a missing or dead target clears the owner's target.
 */
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// 判断AI的目标是否在攻击范围内
/// </summary>
public class AIRequireTargetInRange : AIRequirement
{
    public float Range = 1f;
    
    protected override bool IsSatisfied()
    {
        if(aiInfo.target == null || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = false;
        }
        else
        {
            // A Range of 1 or less is used as given, and above 1 the owner's AtkRangeOffset is
            // added, so Range 2 with offset 0.5 gives a 5 by 5 square.
            var ownerBounds = new Bounds(
                    aiInfo.owner.GetAtkBound().center,
                    2f * (Range <= 1f
                            ? Range
                            : Range + aiInfo.owner.AtkRangeOffset) * Vector2.one);
            // A target without a Collider2D has zero size, so only its center can intersect.
            var targetBounds = new Bounds(aiInfo.targetCenter,
                aiInfo.target.GetComponent<Collider2D>()
                    ? aiInfo.target.GetComponent<Collider2D>().bounds.size
                    : Vector3.zero);
            val = ownerBounds.Intersects(targetBounds);
        }

        return base.IsSatisfied();
    }
}
