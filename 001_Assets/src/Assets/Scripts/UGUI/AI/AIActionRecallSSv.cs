/*
 * Recalls the SSv through the owner master when there is one. Otherwise, an owner SSv only has its
 * abroadTarget cleared.
 */
using Spine.Unity;
using UnityEngine;


public class AIActionRecallSSv : AIAction
{
    public override void BeginAction()
    {
        if (aiInfo.ownerMaster)
        {
            aiInfo.ownerMaster.RecallSSv();
        }else if (aiInfo.ownerSSv)
        {
            aiInfo.ownerSSv.abroadTarget = null;
        }

        base.BeginAction();
    }
}
