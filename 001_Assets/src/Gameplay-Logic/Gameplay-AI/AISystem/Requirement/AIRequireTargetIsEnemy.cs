/*
 * Reads the target's isEnemy flag without checking whether the target is alive.
 */
using UnityEngine;
/// <summary>
/// 判断AI的目标是否为敌对单位
/// </summary>
public class AIRequireTargetIsEnemy : AIRequirement
{
    
    protected override bool IsSatisfied()
    {
        val = aiInfo.target && aiInfo.target.isEnemy;
        return base.IsSatisfied();
    }
}
