/*
 * Narrows the hit check to a sender that is still alive and whose layer is in the configured mask.
 * In any other case the stored damage info is cleared, so later hit checks fail until a new hit is
 * recorded.
 */
using UnityEngine;
/// <summary>
/// 判断受击者是否属于指定的层级
/// </summary>
public class AIRequireHitSenderInCertainLayer : AIRequireGetHit
{
    public LayerMask layer;
    protected override bool IsSatisfied()
    {
        if (base.IsSatisfied() && aiInfo.damageInfo.sender && aiInfo.damageInfo.sender.GetComponent<HPComponent>() &&
            aiInfo.damageInfo.sender.GetComponent<HPComponent>().IsAlive() &&
            layer.Contains(aiInfo.damageInfo.sender.gameObject.layer))
        {
            val = true;
        }
        else
        {
            aiInfo.damageInfo = default;
            val = false;
        }

        // bOpposite is applied here directly, since base would recompute the hit result and
        // overwrite val.
        return bOpposite ? !val : val;
    }
}
