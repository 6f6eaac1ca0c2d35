/*
 * Passes when the live target has neither a Building nor a HomeBaseController component.
 */
using UnityEngine;
/// <summary>
/// 判断AI的目标是否为建筑
/// </summary>
public class AIRequireTargetNoBuilding : AIRequirement
{
    
    protected override bool IsSatisfied()
    {
        if (!aiInfo.target || !aiInfo.target.IsAlive())
        {
            // A missing or dead target clears the owner's target and returns false directly.
            aiInfo.owner.SetTarget(null);
            return false;
        }
        
        val = !aiInfo.target.GetComponent<Building>() && !aiInfo.target.GetComponent<HomeBaseController>();
        return base.IsSatisfied();
    }
}
