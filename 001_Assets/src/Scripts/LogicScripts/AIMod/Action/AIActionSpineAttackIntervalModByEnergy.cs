/*
 * Attacks faster the fuller the owner's energy is. BeginAction sums two machine-gun buffs and
 * turns the energy fraction into an attack-speed offset. It applies that offset as a single
 * basebf_atkSpdOffset buff on the owner, which ExitAction removes again. The buff object is kept
 * and reused across actions.
 */
using UnityEngine;
using Spine;
using Event = Spine.Event;

public class AIActionSpineAttackIntervalModByEnergy : AIActionSpineAttack
{
    public float maxEnergySpeedOffset;

    private float spdOffsetByEnergy = default;
    private float maxSpdOffsetByBuff = default;

    protected EnergyComponent engyComp;

    protected float costEnergyOffset = default;

    private FBuff spdBf = default;

    public override void BeginAction()
    {
        costEnergyOffset = 0f;
        maxSpdOffsetByBuff = 0f;
        // Every buff on the owner is read here, with no filter list.
        foreach (var bf in aiInfo.ownerBuff.InBuff)
        {
            switch (bf.id)
            {
                case EBuffId.cardbf_machinegunMaxAtkSpdOffset: maxSpdOffsetByBuff += bf.val; break;
                case EBuffId.cardbf_machinegunAtkRcvEnergyOffset: costEnergyOffset += bf.val; break;
            }
        }

        if (!engyComp) engyComp = aiInfo.owner.GetComponent<EnergyComponent>();
        // Lerp clamps the fraction to 0..1; with a 0.5 offset, a 0.2 buff and 50 of 100 energy,
        // the offset is 0.35.
        spdOffsetByEnergy=Mathf.Lerp(0, maxEnergySpeedOffset + maxSpdOffsetByBuff, engyComp.Energy / engyComp.MaxEnergy);

        // The first action creates the buff with a 999 duration; later actions update and re-add
        // the same FBuff instance so only one speed buff exists.
        if (spdBf == null)
        {
            spdBf = aiInfo.ownerBuff.AddBuff(EBuffId.basebf_atkSpdOffset, spdOffsetByEnergy, 999f,0,default);
        }
        else 
        {
            spdBf.val = spdOffsetByEnergy;
            aiInfo.ownerBuff.AddBuff(spdBf); 
        }

        base.BeginAction();
    }

    public override void ExitAction()
    {
        // Removing the buff on exit limits the speed bonus to the time the action runs.
        aiInfo.ownerBuff.RemoveBuff(spdBf);

        base.ExitAction();
    }
}
