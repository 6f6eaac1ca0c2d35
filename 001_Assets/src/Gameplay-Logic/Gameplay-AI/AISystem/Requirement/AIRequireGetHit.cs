/*
 * Counts the owner as hit when damage info is stored with a result above 0.5, and optionally only
 * within a time window after the last hit.
 */
using UnityEngine;
/// <summary>
/// 判断是否受击
/// </summary>
public class AIRequireGetHit : AIRequirement
{
    /// <summary>
    /// 被击打后多久内需要进行判断 <= 0 为无致命判定
    /// </summary>
    public float maxIntervalAfterHit;
    

    protected override bool IsSatisfied()
    {
        if (aiInfo.damageInfo != default)
        {
            val = aiInfo.damageInfo.dmgResult > 0.5f;
            if (maxIntervalAfterHit > 0)
                val &= aiInfo.lastHitTimestamp + maxIntervalAfterHit > Time.time;
        }
        else
        {
            // No stored damage info means no hit.
            val = false;
        }
        
        return base.IsSatisfied();
    }
}
