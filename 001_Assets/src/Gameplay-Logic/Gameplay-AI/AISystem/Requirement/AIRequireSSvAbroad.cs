/*
 * For a master, reports whether all its sservants are abroad. For an SSv owner, reports whether it
 * holds an abroad target, and first drops a target that has an HPComponent and is dead. With
 * neither, val is left unchanged.
 */
using UnityEngine;
/// <summary>
/// 判断信徒是否已有外出目标
/// </summary>
public class AIRequireSSvAbroad : AIRequirement
{
    protected override bool IsSatisfied()
    {
        if (aiInfo.ownerMaster)
        {
            val = aiInfo.ownerMaster.bAllSSvAbroad;
        }
        else if (aiInfo.ownerSSv)
        {
            if (aiInfo.ownerSSv.abroadTarget &&
                aiInfo.ownerSSv.abroadTarget.GetComponent<HPComponent>() &&
                !aiInfo.ownerSSv.abroadTarget.GetComponent<HPComponent>().IsAlive())
            {
                aiInfo.ownerSSv.abroadTarget = null;
            }

            // The Unity object converts to bool, so a null or destroyed target gives false.
            val = aiInfo.ownerSSv.abroadTarget;
        }

        return base.IsSatisfied();
    }
}
