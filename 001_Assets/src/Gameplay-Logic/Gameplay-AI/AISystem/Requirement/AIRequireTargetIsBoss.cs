/*
 * Passes when the live target has an Enemy component whose id PropManager counts as a boss.
 */
using UnityEngine;

/// <summary>
/// 判断AI的目标是否为BOSS
/// </summary>
public class AIRequireTargetIsBoss : AIRequirement
{
    protected override bool IsSatisfied()
    {
        var isBoss = false;
        var enemyComp = aiInfo?.target?.GetComponent<Enemy>();
        if (enemyComp != null)
        {
            isBoss = PropManager.IsBoss(enemyComp.id);
        }

        // A target without an Enemy component gives false, and the owner's target is not cleared
        // here.
        val = aiInfo.target && aiInfo.target.IsAlive() && isBoss;
        return base.IsSatisfied();
    }
}
