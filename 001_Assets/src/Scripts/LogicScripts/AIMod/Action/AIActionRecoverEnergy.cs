/*
 * Adds energy to the owner's EnergyComponent on every tick of the action. The amount per tick is
 * revEnergy plus buff-driven extras. A percentage-of-max bonus is computed once in BeginAction and
 * then added on each tick together with flat offsets read fresh from the owner's buffs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIActionRecoverEnergy : AIAction
{
    public float revEnergy;

    protected EnergyComponent engyComp;

    /// <summary>
    /// Reset to zero on each BeginAction before the percentage buffs are summed again.
    /// </summary>
    private float extraRcvEnergy = default;

    public override void BeginAction()
    {
        extraRcvEnergy = 0f;
        // The component is cached on first use; BeginAction must run before TickAction or engyComp
        // is unset.
        if (!engyComp) engyComp = aiInfo.owner.GetComponent<EnergyComponent>();

        foreach (var bf in aiInfo.ownerBuff.InBuff)
        {
            if (relatedBuff == null || relatedBuff.Contains(bf.id))
            {
                switch (bf.id)
                {
                    case EBuffId.cardbf_initPctgEnergy:
                        // Converts a fraction of max energy into a flat amount, e.g. 0.2 with
                        // MaxEnergy 100 gives 20.
                        extraRcvEnergy += bf.val * engyComp.MaxEnergy; break;
                }
            }
        }

        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        // Starts from the percentage bonus and is added each tick, not just once; the total is not
        // scaled by tick.
        float tickRcvEnergy = extraRcvEnergy;
        foreach (var bf in aiInfo.ownerBuff.InBuff)
        {
            if (relatedBuff == null || relatedBuff.Contains(bf.id))
            {
                switch (bf.id)
                {
                    case EBuffId.cardbf_atkRcvEnergyOffset:
                    case EBuffId.cardbf_enmDieEnergyRcvOffset:
                    case EBuffId.cardbf_dmgRcvEnergyOffset:
                    case EBuffId.cardbf_atkCostEnergyOffset: tickRcvEnergy += bf.val; break;

                }
            }
        }

        // Revenge example: revEnergy 5, bonus 20 and an offset buff of 2 add 27 energy on this
        // tick.
        engyComp.ModEnergy(revEnergy + tickRcvEnergy);
        base.TickAction(tick);
    }
    /// <summary>
    /// Buff ids allowed to contribute; a null list lets every buff on the owner count.
    /// </summary>
    public List<EBuffId> relatedBuff = new List<EBuffId>();

}
