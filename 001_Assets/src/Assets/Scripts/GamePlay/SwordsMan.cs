/*
 * Makes a melee unit that, with full energy, shields a nearby ally whose health is low. Energy is
 * filled on enable and spent 100 at a time. Update polls at most once per second while energy is
 * at least 100. A box scan then picks the first low-HP unit that has a BuffComponent. That target
 * gets a shield buff, and so do the swordsman and a limited number of further units. Card buffs
 * tune energy gained per attack, shield size and how many extra units are shielded.
 */
using System.Linq;
using Framework;
using Framework.Physics;
using Framework.Tool;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.StateMachine;

public class SwordsMan : SerializedMonoBehaviour
{
    public int atkActionId;
    AIActionSpineAttack atkAction;
    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;
    /// <summary>
    /// Health fraction compared with GetHPPctg; a unit is a candidate only when it is strictly
    /// below this value.
    /// </summary>
    public float triggerHpPctg;
    public float shieldPoint;
    /// <summary>
    /// How many units besides the main target may receive the shield, subject to the counting in
    /// CheckValidTgt.
    /// </summary>
    public int extraUnitCount = 1;
    public AIActionPlayAnim prtectiveShieldAnimAction;
    float atkEnergyRcv, detectTimestamp;

    void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        // Each projectile spawned by the attack action refunds the energy summed from the card
        // buffs.
        if (atkEnergyRcv > 0)
        {
            energyComp.RecoverEnergy(atkEnergyRcv);
        }
    }

    void OnEnable()
    {
        if (energyComp)
        {
            energyComp.Energy = energyComp.MaxEnergy;
        }
    }

    private void Update()
    {
        // The timestamp is set only when a scan runs, so a full-energy unit with no wounded ally
        // rescans every second, not every frame.
        if (energyComp.energy >= 100 && Time.time - detectTimestamp > 1)
        {
            CheckValidTgt();
            detectTimestamp = Time.time;
        }
    }

    void CheckValidTgt()
    {
        var cols = EasyPhysics.OverlapBoxAll(transform.position, aiCtrl.GetSearchRange(), 0, aiCtrl.HealLayers);
        if (!cols.Any(c =>
                c != null && c.TryGetComponent<HPComponent>(out var hpComp) && hpComp.GetHPPctg() < triggerHpPctg &&
                c.TryGetComponent<BuffComponent>(out var buffComp)))
            return;

        // Repeats the Any predicate, so this picks the same first candidate in collider order.
        var tgtCol = cols.First(c =>
            c != null && c.TryGetComponent<HPComponent>(out var hpComp) && hpComp.GetHPPctg() < triggerHpPctg &&
            c.TryGetComponent<BuffComponent>(out var buffComp));

        aiCtrl.actionQueue.Enqueue(prtectiveShieldAnimAction);
        
        // Spends the 100 energy that the Update check requires, which stops further scans until
        // energy is rebuilt.
        energyComp.CostEnergy(100);
        
        var recvHPBf = new FBuff()
            {
                id = EBuffId.bf_addShield, duration = 999, val = shieldPoint
            };
        var recvHPRatioBf = (FBuff) null;
        // Clones each time so every receiver owns a separate buff instance rather than sharing
        // one.
        tgtCol.GetComponent<BuffComponent>().AddBuff(recvHPBf.Clone());

        if (recvHPRatioBf != null)
        {
            tgtCol.GetComponent<BuffComponent>().AddBuff(recvHPRatioBf.Clone());
        }
        
        if (tgtCol.transform == transform)
        {
            // When the swordsman is the target itself, count rises only for other units, so the
            // first extraUnitCount other units with a BuffComponent are shielded.
            var count = 0;
            foreach (var col in cols.Where(t=>t!=null))
            {
                if (col.transform != transform) count++;
                if (col.TryGetComponent<BuffComponent>(out var hpComp) && col.transform != transform && count <= extraUnitCount)
                {
                    hpComp.AddBuff(recvHPBf.Clone());
                    if (recvHPRatioBf != null)
                    {
                        hpComp.AddBuff(recvHPRatioBf.Clone());
                    }
                }
            }
        }
        else
        {
            buffComp.AddBuff(recvHPBf.Clone());
            if (recvHPRatioBf != null)
            {
                buffComp.AddBuff(recvHPRatioBf.Clone());
            }

            // Starts at 1 and rises for every non-null collider, including self and the target,
            // before the check. With extraUnitCount of 3, only the first two colliders in scan
            // order can qualify.
            var count = 1;
            foreach (var col in cols.Where(t=>t!=null))
            {
                count++;
                if (col.TryGetComponent<BuffComponent>(out var hpComp) && col != tgtCol && col.transform != transform && count <= extraUnitCount)
                {
                    hpComp.AddBuff(recvHPBf.Clone());
                    if (recvHPRatioBf != null)
                    {
                        hpComp.AddBuff(recvHPRatioBf.Clone());
                    }
                }
            }
        }
        
        EasyPhysics.Release(cols);
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_atkRcvEnergy)
        {
            atkEnergyRcv += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_swordsManExtraShield)
        {
            shieldPoint += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_swordsManExtraTgtCount)
        {
            extraUnitCount += (int)buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_atkRcvEnergy)
        {
            atkEnergyRcv -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_swordsManExtraShield)
        {
            shieldPoint -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_swordsManExtraTgtCount)
        {
            extraUnitCount -= (int)buff.val;
        }
    }
}
