using UnityEngine;

/// <summary>
/// 判断AI的目标是否为BOSS
/// </summary>
public class AIRequireTargetIsBoss : AIRequirement
{
    protected override bool IsSatisfied()
    {
        var val2 = false;
        var enemyComp = aiInfo?.target?.GetComponent<Enemy>();
        if (enemyComp != null)
        {
            val2 = PropManager.IsBoss(enemyComp.id);
        }

        val = aiInfo.target && aiInfo.target.IsAlive() && val2;
        return base.IsSatisfied();
    }
}
