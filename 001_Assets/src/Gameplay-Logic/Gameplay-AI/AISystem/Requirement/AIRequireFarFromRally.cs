/*
 * Reports whether the owner's center is more than range units from its rally point on the XY
 * plane.
 */
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// 是否和Rally Point相距超过一定的范围，一般用于采集AI
/// </summary>
public class AIRequireFarFromRally : AIRequirement
{
    public float range = 1;
    protected override bool IsSatisfied()
    {
        // The cast to Vector2 drops depth, and the squared comparison avoids a square root, so
        // range 2 needs a squared distance above 4.
        val = ((Vector2)(aiInfo.ownerCenter - aiInfo.owner.GetRallyPoint())).SqrMagnitude() > range * range;
        return base.IsSatisfied();
    }
}
