/*
 * Sets the owner's idle animation name to animName when the action begins, if aiInfo is set.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class AIActionChangeIdleAnimName : AIAction
{
    public string animName;

    public override void BeginAction()
    {
        if (aiInfo != null)
        {
            aiInfo.owner.IdleAnimName = animName;
        }
        base.BeginAction();
    }
}
