/*
 * Reads the isEnemy flag from the owner's HP component.
 */
using UnityEngine;
/// <summary>
/// 判断自己是否是敌人
/// </summary>
public class AIRequireSelfIsEnemy : AIRequirement
{
    
    protected override bool IsSatisfied()
    {
        val = aiInfo.owner.hpComp.isEnemy;
        return base.IsSatisfied();
    }
}
