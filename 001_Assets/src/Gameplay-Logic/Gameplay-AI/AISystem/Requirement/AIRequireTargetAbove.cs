/*
 * Passes when the live target's transform is higher on Y than the owner's; a missing or dead
 * target clears the owner's target and fails.
 */
using UnityEngine;
/// <summary>
/// 判断AI的目标是否在上方
/// </summary>
public class AIRequireTargetAbove : AIRequirement
{
    protected override bool IsSatisfied()
    {
        if(aiInfo.target == null || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = false;
        }
        else
        {
            // Compares pivot positions, not centers or bounds.
            val = aiInfo.target.transform.position.y > aiInfo.owner.transform.position.y;
        }
        

        return base.IsSatisfied();
    }
}
