/*
 * Passes when the live target's layer is set in targetLayer; a missing or dead target clears the
 * owner's target and fails.
 */
using UnityEngine;
/// <summary>
/// 判断AI的目标是否属于指定的层级
/// </summary>
public class AIRequireTargetInCertainLayer : AIRequirement
{
    public LayerMask targetLayer;
    protected override bool IsSatisfied()
    {
        if (aiInfo.target == null || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = false;
        }
        else
        {
            // Tests the bit for the target's layer, so layer 8 checks the bit with value 256.
            val = (targetLayer.value & 1 << aiInfo.target.gameObject.layer) != 0;
        }
        
        return base.IsSatisfied();
    }
}
