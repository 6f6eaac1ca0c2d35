/*
 * Passes when the live target's HP is below its modified maximum; a missing or dead target clears
 * the owner's target and fails.
 */
using UnityEngine;
/// <summary>
/// 判断AI的目标是否需要加血
/// </summary>
public class AIRequireTargetNotMaxHealth : AIRequirement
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
            val = aiInfo.target.HP < aiInfo.target.ModedMaxHP;
        }

        return base.IsSatisfied();
    }
}
