/*
 * Passes when the owner has no target or its target is dead, and in that case also clears the
 * owner's target.
 */
using UnityEngine;
/// <summary>
/// 判断AI是否有目标
/// </summary>
public class AIRequireNoTarget : AIRequirement
{
    protected override bool IsSatisfied()
    {
        if (aiInfo.target == null || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = true;
        }
        else
        {
            val = false;
        }
        return base.IsSatisfied();
    }
}
