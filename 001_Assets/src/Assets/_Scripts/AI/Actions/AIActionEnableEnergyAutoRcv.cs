/*
 * Turns auto-recovery of the owner's EnergyComponent on or off when the action begins, looking the
 * component up once and then reusing it.
 */
using UnityEngine;

public class AIActionEnableEnergyAutoRcv : AIAction
{
    public bool enable;
    EnergyComponent energyComp;

    public override void BeginAction()
    {
        if (aiInfo == null) return;
        if (!energyComp)
        {
            energyComp = aiInfo.owner.GetComponent<EnergyComponent>();
        }
        energyComp.BAutoRecover = enable;
        base.BeginAction();
    }
}
