/*
 * Points aiInfo.target at the HPComponent of the owner SSv's abroadTarget, when both exist, before
 * the base action begins.
 */
using Spine.Unity;
using UnityEngine;


public class AIActionSetAbroadTarget : AIAction
{
    public override void BeginAction()
    {
        if (aiInfo.ownerSSv && aiInfo.ownerSSv.abroadTarget)
        {
            aiInfo.target = aiInfo.ownerSSv.abroadTarget.GetComponent<HPComponent>();
        }
        base.BeginAction();
    }
}
