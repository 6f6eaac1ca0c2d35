/*
 * Starts the base action, then clears the owner's target through SetTarget(null).
 */
using Spine.Unity;
using UnityEngine;


public class AIActionRemoveTarget : AIAction
{
    public override void BeginAction()
    {
        base.BeginAction();
        aiInfo.owner.SetTarget(null);
    }
}
