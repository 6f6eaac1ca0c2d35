/*
 * Turns card buffs on this unit into running totals that change two of its attacks. Awake looks up
 * a normal and a special spine attack by their configured ids, then subscribes to buff add/remove
 * and to each attack's prop spawn. Each normal attack prop that spawns recovers energy. Each
 * special attack hit applies a clone of an attack-speed buff to the target. If extra control is
 * granted, it also watches the target's death for one control window. A death in that window
 * copies the target's brainwash debuff onto nearby units.
 */
using System.Linq;
using Framework.Physics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;

public class Warlock : MonoBehaviour
{
    /// <summary>
    /// Looked up through AIController in Awake; it must resolve to an AIActionSpineAttack, or the
    /// cast yields null and the subscription right after it throws.
    /// </summary>
    public int atkActionId;
    public int specialAtkActionId;

    AIActionSpineAttack atkAction, specialAtkAction;

    BuffComponent buffComp;
    HPComponent hpComp;
    EnergyComponent energyComp;
    AIController ai;

    /// <summary>
    /// Energy recovered per normal attack prop, the sum of all active atkRcvEnergy buff values.
    /// </summary>
    float atkEnergyRcv;

    /// <summary>
    /// Template cloned onto special-attack targets; val sums ConverMania buff values and duration
    /// tracks the special attack's buff duration.
    /// </summary>
    FBuff atkSpdBf;
    /// <summary>
    /// Maximum number of extra units a dying controlled unit passes its brainwash to.
    /// </summary>
    int extraControlCount;

    void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        ai = GetComponent<AIController>();
        hpComp = GetComponent<HPComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        atkAction = ai.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        specialAtkAction = ai.GetActionById(specialAtkActionId) as AIActionSpineAttack;
        specialAtkAction.OnSpawnAtkProp += OnSpawnSpecialAtkProp;

        // Duration is copied once here; control-duration buffs later shift both this and
        // AtkPrm.buffDuration by the same amount, keeping them equal.
        atkSpdBf = new FBuff()
        {
            id = EBuffId.basebf_atkSpdPctgOffset,
            val = 0,
            duration = specialAtkAction.AtkPrm.buffDuration,
        };
    }

    private void OnSpawnSpecialAtkProp(AttackProp atkProp)
    {
        atkProp.OnHitTarget += OnSpecialAtkHit;
    }


    void OnSpecialAtkHit(FHitInfo hitInfo)
    {
        if (hitInfo.reciever == null)
            return;

        if (hitInfo.reciever.TryGetComponent<BuffComponent>(out var buff))
        {
            // The clone is applied only when the summed value exceeds 1, so a single 0.5
            // ConverMania buff gives no attack-speed buff.
            if (atkSpdBf.val > 1)
                buff.AddBuff(atkSpdBf.Clone());
        }

        if (hitInfo.reciever.TryGetComponent<HPComponent>(out var hpComp))
        {
            if (extraControlCount > 0)
            {
                hpComp.OnDie += ControlledUnitDie;
                // Unsubscribes after buffDuration, so only deaths inside the control window spread
                // the debuff.
                UpdateEx.DelayRun(specialAtkAction.AtkPrm.buffDuration, () => { hpComp.OnDie -= ControlledUnitDie; });
            }
        }
    }

    void ControlledUnitDie(FHitInfo hitInfo)
    {
        if (hitInfo == default || hitInfo.reciever == null)
            return;

        // If the dying unit no longer carries brainwash, nothing spreads.
        var dbf = hitInfo.reciever.GetComponent<BuffComponent>().InBuff.FirstOrDefault(b => b.id == EBuffId.dbf_brainwash3);
        if (dbf == null) return;

        var relativePos = hitInfo.reciever.position;
        // Searches a box centred on the dying unit, sized by the AI's search range and filtered by
        // its hit layers.
        var hits = EasyPhysics.OverlapBoxAll(relativePos, ai.GetSearchRange(), 0, (int)ai.HitLayers);
        int controlled = 0;
        // Skips the dying unit itself and colliders without a BuffComponent; with
        // extraControlCount 2 and five eligible hits, only the first two get the debuff.
        for (int i = 0; i < hits.Length && controlled < extraControlCount; ++i)
        {
            var hit = hits[i];
            if (hit && hit.transform != hitInfo.reciever)
            {
                if (hit.TryGetComponent<BuffComponent>(out var beCtrlBuff))
                {
                    beCtrlBuff.AddBuff(dbf.Clone());
                    ++controlled;
                }
            }
        }
        EasyPhysics.Release(hits);
    }

    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        if (atkEnergyRcv > 0)
        {
            energyComp.RecoverEnergy(atkEnergyRcv, false);
        }
    }

    void OnEnable()
    {
        // Each enable starts the unit at full energy.
        if (energyComp) energyComp.Energy = energyComp.MaxEnergy;
    }

    /// <summary>
    /// Each matched id adds to exactly one total; OnRemoveBuff subtracts the same value, so
    /// removing every buff returns the totals to their starting values.
    /// </summary>
    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_warlockConverMania)
        {
            atkSpdBf.val += buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_warlockEvangelist)
        {
            extraControlCount += (int)buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_atkRcvEnergy)
        {
            atkEnergyRcv += buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_warlockControlDurationOffset)
        {
            specialAtkAction.AtkPrm.buffDuration += buff.val;
            atkSpdBf.duration += buff.val;
            return;
        }
    }
    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_warlockConverMania)
        {
            atkSpdBf.val -= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_warlockEvangelist)
        {
            extraControlCount -= (int)buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_atkRcvEnergy)
        {
            atkEnergyRcv -= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_warlockControlDurationOffset)
        {
            specialAtkAction.AtkPrm.buffDuration -= buff.val;
            atkSpdBf.duration -= buff.val;
            return;
        }
    }

}
