/*
 * Passes when the target exists and is alive, and leaves the owner's target untouched.
 */
using Framework.Physics;
using UnityEngine;
/// <summary>
/// 判断AI的目标是否存活
/// </summary>
public class AIRequireTargetIsAlive : AIRequirement
{
    protected override bool IsSatisfied()
    {
        
        
        val = aiInfo.target && aiInfo.target.IsAlive();
        return base.IsSatisfied();
    }
}
