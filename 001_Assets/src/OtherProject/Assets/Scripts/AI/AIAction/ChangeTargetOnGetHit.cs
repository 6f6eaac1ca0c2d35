/*
 * Retargets the owner to the sender of the last recorded hit if that hit came less than a second
 * ago and the owner is not focused on its home base. The hit info is then cleared whether or not a
 * retarget happened.
 */
using UnityEngine;

/// <summary>
/// 受击切换目标
/// </summary>
public class AIActionChangeTargetOnGetHit : AIAction
{
    public override void BeginAction()
    {
        if (aiInfo != null)
        {
            if (aiInfo.damageInfo != default(FHitInfo))
            {
                if (Time.time - aiInfo.lastHitTimestamp < 1f && aiInfo.damageInfo.sender && !aiInfo.owner.focusHomebase)
                {
                    aiInfo.owner.SetTarget(aiInfo.damageInfo.sender.GetComponent<HPComponent>());
                }
            }
        }
        aiInfo.damageInfo = default(FHitInfo);
        base.BeginAction();
    }
}
