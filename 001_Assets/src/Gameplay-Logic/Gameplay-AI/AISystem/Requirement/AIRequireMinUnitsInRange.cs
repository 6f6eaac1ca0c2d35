/*
 * Counts colliders in unitsLayer inside an unrotated box around the owner's center, and passes
 * when the count reaches minUnitCount.
 */
using Framework.Physics;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// 判断AI的范围内是否有超过数量的敌人存活
/// </summary>
public class AIRequireMinUnitsInRange : AIRequirement
{
    public float Range = 1f;
    public int minUnitCount;
    public bool useAtkRange;
    public LayerMask unitsLayer;

    protected override bool IsSatisfied()
    {
        var bounds = new Bounds
        {
            center = aiInfo.ownerCenter,
            size = useAtkRange ? aiInfo.owner.GetAtkBound().size : Range * Vector3.one
        };
        var units = EasyPhysics.OverlapBoxAll(bounds.center, bounds.size, 0, unitsLayer);
        // A minUnitCount of 0 always passes, and the array is released only after its length has
        // been read.
        val = units.TryLength() >= minUnitCount;
        EasyPhysics.Release(units);
        return base.IsSatisfied();
    }
}
