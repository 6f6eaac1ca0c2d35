/*
 * Adjusts a unit's attacks and energy in response to card buffs. Awake caches sibling components,
 * hooks buff add/remove events and looks up two spine attack actions and a counted requirement by
 * inspector ids, recording each attack prop's starting MaxHitNum. Buff callbacks keep running
 * totals and scale values up on add and back down on remove. When an attack prop spawns, those
 * totals are written into it, and the invisible attack also spends energy.
 */
using Framework.Physics;
using UnityEngine;
using UnityEngine.Events;


public class Ninja : MonoBehaviour
{
    public int ivsbAtkActionId;
    public int debutAtkActionId;
    public int debutAtkRequireId;

    /// <summary>
    /// Energy spent per invisible attack before the bounce multiplier; scaled by
    /// cardbf_atkCostEnergyScale buffs.
    /// </summary>
    public float invisibleEnergyCost;
    public LayerMask allyLayer;

    AIActionSpineAttack ivsbAtkAction;
    AIActionSpineAttack debutAtkAction;
    AIRequireCertainTimes debutAtkRequire;

    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;
    HPComponent hpComp;
    Building bdComp;

    /// <summary>
    /// Number of active bounce-offset buffs; each one adds another unit of energy cost per
    /// invisible attack.
    /// </summary>
    int bounceBfCount;
    /// <summary>
    /// Sum of the values of all active bounce-offset buffs, added to both attacks' base hit counts.
    /// </summary>
    int bounceCountOffset;
    int orgBounceCount;
    int debutOrgBounceCount;

    FBuffOvrdInfo transferDmgBf;
    
    Prop prop;

    void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        energyComp = GetComponent<EnergyComponent>();
        hpComp = GetComponent<HPComponent>();
        bdComp = GetComponent<Building>();
        prop = GetComponent<Prop>();

        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        } 

        ivsbAtkAction = aiCtrl.GetActionById(ivsbAtkActionId) as AIActionSpineAttack;
        if (ivsbAtkAction != null)
        {
            ivsbAtkAction.OnSpawnAtkProp += OnSpawnAtkProp;
            // Assumes the action's AtkProp carries an AttackProp; its MaxHitNum here is the base
            // that offsets are added to.
            orgBounceCount = ivsbAtkAction.AtkProp.GetComponent<AttackProp>().MaxHitNum;
        }

        debutAtkAction = aiCtrl.GetActionById(debutAtkActionId) as AIActionSpineAttack;
        if (debutAtkAction != null)
        {
            debutAtkAction.OnSpawnAtkProp += OnSpawnDebutAtkProp;
            debutOrgBounceCount = debutAtkAction.AtkProp.GetComponent<AttackProp>().MaxHitNum;
        }

        debutAtkRequire = aiCtrl.GetRequirementById(debutAtkRequireId) as AIRequireCertainTimes;
        transferDmgBf = new FBuffOvrdInfo()
        {
            id = EBuffId.bf_dmgTransfer,
            ovrdDuration = 1
        };
    }

    void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        if (ivsbAtkAction != null)
        {
            ivsbAtkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_ninjaBouncyNumOffset)
        {
            bounceBfCount++;
            bounceCountOffset += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_ninjaRcvEnergyByPlay)
        {
            // Overflow is measured before recovering. Example: val 30, energy 80, max 100 gives
            // overflow 10, which becomes an attack percentage offset of 0.1 for 15.
            var overflowVal = buff.val + energyComp.energy - energyComp.MaxEnergy;
            energyComp.RecoverEnergy(buff.val);

            if (overflowVal > 0)
            {
                var pctgVal = overflowVal / energyComp.MaxEnergy;
                buffComp.AddBuff(EBuffId.basebf_atkPctgOffset, pctgVal, 15);
            }
        }
        else if (buff.id == EBuffId.cardbf_ninjaRcvSurrondingEnergyByPlay)
        {
            // The ally energy grant runs one frame later instead of inside the buff callback.
            UpdateEx.NextFrameRun(() => RcvSurroundingEnergy(buff.val));
        }
        else if (buff.id == EBuffId.cardbf_ninjaExtraAtkByPlay)
        {
            // Raises how many times the requirement allows the debut attack; the matching remove
            // subtracts the same amount.
            debutAtkRequire.maxTimes += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            invisibleEnergyCost *= buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_ninjaBouncyNumOffset)
        {
            bounceBfCount--;
            bounceCountOffset -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_ninjaRcvEnergyByPlay)
        { 

        }
        else if (buff.id == EBuffId.cardbf_ninjaExtraAtkByPlay)
        {
            debutAtkRequire.maxTimes -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            invisibleEnergyCost /= buff.val;
        }
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        // Example: a base of 3 with offsets totalling +2 gives 5 hits.
        atkProp.MaxHitNum = orgBounceCount + bounceCountOffset;
        // Example: cost 5 with two bounce buffs spends 5 * 3 = 15 energy.
        energyComp.CostEnergy(invisibleEnergyCost * (bounceBfCount + 1));
    }

    void OnSpawnDebutAtkProp(AttackProp atkProp)
    {
        atkProp.MaxHitNum = debutOrgBounceCount + bounceCountOffset;
    }

    void RcvSurroundingEnergy(float val)
    {
        // Searches a box sized by the AI search range, filtered to the ally layer.
        var cols = EasyPhysics.OverlapBoxAll(transform.position, aiCtrl.GetSearchRange(), 0, allyLayer);
        foreach (var col in cols)
        {
            if (col && col.TryGetComponent<EnergyComponent>(out var energyComp))
            {
                // Allies with no Prop also receive energy; only props of the same kind as this one
                // are skipped.
                if (!col.TryGetComponent<Prop>(out var prop) 
                    || !PropManager.IsSameKind(prop.id, this.prop.id))
                {
                    energyComp.RecoverEnergy(val);
                }
            }
        }
        // The collider array is handed back to EasyPhysics once the loop has finished with it.
        EasyPhysics.Release(cols);
    }
}
