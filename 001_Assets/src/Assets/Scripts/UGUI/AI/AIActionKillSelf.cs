/*
 * Starts the base action, then instantly kills the owner through its HPComponent when it has one.
 */
using Spine.Unity;
using UnityEngine;


public class AIActionKillSelf : AIAction
{
    public override void BeginAction()
    {
        base.BeginAction();
        var hpc = aiInfo.owner.GetComponent<HPComponent>();
        if (hpc != null) hpc.InstantKill();
    }
}
