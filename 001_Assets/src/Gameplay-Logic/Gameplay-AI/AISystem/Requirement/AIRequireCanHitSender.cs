/*
 * Narrows the hit check so that a recent hit counts only when its sender is alive, is in the
 * owner's hit layers, can be reached by a path and is within 15 units. In every other case the
 * stored damage info is cleared.
 */
using UnityEngine;
/// <summary>
/// 判断受击者是否可以击打自己
/// </summary>
public class AIRequireCanHitSender : AIRequireGetHit
{

    protected override bool IsSatisfied()
    {
        if (base.IsSatisfied() && aiInfo.damageInfo.sender && aiInfo.damageInfo.sender.GetComponent<HPComponent>() &&
            aiInfo.damageInfo.sender.GetComponent<HPComponent>().IsAlive() &&
            aiInfo.owner.HitLayers.Contains(aiInfo.damageInfo.sender.gameObject.layer))
        {
            // Distances are compared squared against 15² = 225, so a sender 12 units away (144)
            // passes and one 16 units away (256) fails.
            if (PathFindingUtility.IsPathPossible(aiInfo.ownerCenter, aiInfo.damageInfo.sender.GetCenter()) &&
                Vector3.SqrMagnitude(aiInfo.ownerCenter - aiInfo.damageInfo.sender.GetCenter()) < Mathf.Pow(15f, 2))
            {
                val = true;
            }
            else
            {
                // Clearing damageInfo makes later hit checks on this owner treat it as not hit.
                aiInfo.damageInfo = default;
                val = false;
            }
        }
        else
        {
            aiInfo.damageInfo = default;
            val = false;
        }

        // bOpposite is applied here directly because calling base would rerun the hit check and
        // overwrite val.
        return bOpposite ? !val : val;
    }
}
