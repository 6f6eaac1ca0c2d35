/*
 * Passes when the owner's collider touches any collider in its hit or heal layers.
 */
using Framework.Physics;
using UnityEngine;
/// <summary>
/// 判断AI是否盯上了其可以攻击的目标
/// </summary>
public class AIRequireTriggerStay : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // When the fixed frame count plus the instance ID is even, the test is skipped and the
        // previous val is returned, so units take turns on alternate frames according to their
        // IDs.
        if ((GameManager.Instance.fixedFrameCount + aiInfo.owner.GetInstanceID()) % 2 == 0)
        {
            return base.IsSatisfied();
        }
        bool flag = false;
        var mask = aiInfo.owner.HitLayers.value | aiInfo.owner.HealLayers.value;
        if (aiInfo != null && aiInfo.ownerCollider != null && Physics2D.IsTouchingLayers(aiInfo.ownerCollider, mask))
        {
            
            flag = true;
        }

        val = flag;
        return base.IsSatisfied();
    }
}
