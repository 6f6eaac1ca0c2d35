/*
 * Makes the owner master send its SSv abroad toward the current target, but only when both exist,
 * and then starts the base action.
 */
using Spine.Unity;
using UnityEngine;


public class AIActionAbroadAllSSv : AIAction
{
    public override void BeginAction()
    {
        if (aiInfo.target && aiInfo.ownerMaster)
        {
            aiInfo.ownerMaster.AbroadSSv(aiInfo.target.transform);
        }
        base.BeginAction();
    }
}
