/*
 * Passes when any collider in validMask lies inside an unrotated square around the owner's
 * position, and runs that search at most once per detectionInterval seconds.
 */
using Framework.Physics;
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// 判断是否有合法目标
/// </summary>
public class AIRequireValidUnit : AIRequirement
{
    public float range = 1f;
    public bool useAtkRange;
    public LayerMask validMask;
    public float detectionInterval;
    private float detectionTimestamp;


    protected override bool IsSatisfied()
    {
        // Between searches the stored val is returned; a detectionInterval of 0 searches on every
        // call.
        if (Time.time - detectionTimestamp < detectionInterval) return base.IsSatisfied();
        detectionTimestamp = Time.time;

        // With useAtkRange, the side is the mean of ModedAtkRange x and y, so (2, 4) gives a 3 by
        // 3 square.
        var validAtkRange =
            useAtkRange ? (aiInfo.owner.ModedAtkRange.x + aiInfo.owner.ModedAtkRange.y) * 0.5f : range;
        var units = EasyPhysics.OverlapBoxAll(
            aiInfo.owner.transform.position, Vector2.one * validAtkRange, 0, validMask);
        val = units.TryLength() > 0;

        EasyPhysics.Release(units);
        return base.IsSatisfied();
    }
}
