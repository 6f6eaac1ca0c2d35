/*
 * Passes when the live target's layer is in the owner's HealLayers; a missing or dead target
 * clears the owner's target and fails.
 */
using UnityEngine;
/// <summary>
/// 判断AI的目标是否为应该被加血的目标
/// </summary>
public class AIRequireTargetInHealLayer : AIRequirement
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
            val = aiInfo.owner.HealLayers.Contains(aiInfo.target.gameObject.layer);
        }
        
        return base.IsSatisfied();
    }
}
