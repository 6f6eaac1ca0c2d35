/*
 * Tower tied to a MagicCircleDot. It spawns phoenixes at the circle, and card buffs of four stat
 * ids are forwarded to them as they are added or removed. While its dot leads the circle's
 * activation, the tower's energy bar sits at the circle and its energy component is enabled. Spine
 * attacks and skills cast in the circle feed energy to the lead dot. spawnedPhoenix is the shared
 * state: SpawnPhoenix adds to it, RemovePhoenix drops an entry on death, and deactivation kills
 * every live phoenix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class PhoenixTower : MonoBehaviour
{
    public float atkRcvEnergy = 10;

    [HideInInspector]
    public MagicCircleDot magicCircleDot;

    List<Transform> spawnedPhoenix = new List<Transform>();
    EnergyComponent energyComp;
    AIController aiCtrl;
    AIActionSpineAttack spineAttackAction;
    BuffComponent buffComp;

    /// <summary>
    /// Fixed id of the spine attack action looked up in Awake.
    /// </summary>
    int spineAtkId = 2;

    /// <summary>
    /// Offset last added to the energy slider. It is subtracted before a new one is applied, so
    /// repeated activations do not pile up.
    /// </summary>
    Vector3 appliedSliderOffset;

    void Awake()
    {
        magicCircleDot = GetComponent<MagicCircleDot>();
        energyComp = GetComponent<EnergyComponent>();
        aiCtrl = GetComponent<AIController>();
        spineAttackAction = aiCtrl.GetActionById(spineAtkId) as AIActionSpineAttack;
        spineAttackAction.OnSpawnAtkProp += OnSpineAttack;
        buffComp = GetComponent<BuffComponent>();
        buffComp.OnAddBuff += OnAddBuff;
        buffComp.OnRemoveBuff += OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle += OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle += OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle += OnSkillInSideMagicCircle;
    }

    void OnDestroy()
    {
        if (spineAttackAction != null)
        {
            spineAttackAction.OnSpawnAtkProp -= OnSpineAttack;
        }
        buffComp.OnAddBuff -= OnAddBuff;
        buffComp.OnRemoveBuff -= OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle -= OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle -= OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle -= OnSkillInSideMagicCircle;
    }

    void OnDisable()
    {
        energyComp.enabled = false;
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        // The same four ids are tested in OnRemoveBuff and SpawnPhoenix, and all three lists must
        // match.
        if (buff.id == EBuffId.cardbf_atkDmgOffset ||
            buff.id == EBuffId.cardbf_atkSpdOffset ||
            buff.id == EBuffId.cafdbf_phoenixSurviveTime ||
            buff.id == EBuffId.cardbf_atkOrSearchRangeOffset)
        {
            foreach (var phoenix in spawnedPhoenix)
            {
                var phoenixBuffComp = phoenix.GetComponent<BuffComponent>();
                // The same FBuff instance is handed to each phoenix, and removal later passes that
                // instance again.
                phoenixBuffComp.AddBuff(buff);
            }
        }
        else if (buff.id == EBuffId.cardbf_atkRcvEnergyOffset)
        {
            atkRcvEnergy += buff.val;
        }
    }
    
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_atkDmgOffset ||
            buff.id == EBuffId.cardbf_atkSpdOffset ||
            buff.id == EBuffId.cafdbf_phoenixSurviveTime ||
            buff.id == EBuffId.cardbf_atkOrSearchRangeOffset)
        {
            foreach (var phoenix in spawnedPhoenix)
            {
                var phoenixBuffComp = phoenix.GetComponent<BuffComponent>();
                phoenixBuffComp.RemoveBuff(buff);
            }
        }
        else if (buff.id == EBuffId.cardbf_atkRcvEnergyOffset)
        {
            atkRcvEnergy -= buff.val;
        }
    }

    void OnMagicCircleActivate(MagicCircleDot dot)
    {
        // Only reacts when this tower's own dot is the one leading the activation.
        if (dot.leadActivateDot == magicCircleDot)
        {
            energyComp.SliderOffset -= appliedSliderOffset;
            // Example: circle at (5,2,0) and tower at (3,0,0) gives (2,2,0) + down = (2,1,0).
            appliedSliderOffset = magicCircleDot.magicCircle.position - transform.position + Vector3.down;
            energyComp.SliderOffset += appliedSliderOffset;
            energyComp.enabled = true;
        }
    }
    
    void OnMagicCircleDeactivate(MagicCircleDot dot)
    {
        energyComp.enabled = false;
        
        // Iterates a copy because killing may raise OnDie, whose RemovePhoenix handler edits
        // spawnedPhoenix.
        var children = new List<Transform>(spawnedPhoenix);
        foreach (var child in children.Where(p => p != null && p.gameObject))
        {
            if (child.TryGetComponent<HPComponent>(out var hpComp) && hpComp.IsAlive())
            {
                hpComp.InstantKill();
            }
        }
        // Sweeps entries that are destroyed or no longer alive. Every entry must carry an
        // HPComponent.
        spawnedPhoenix.RemoveAll(p => p == null || !p.GetComponent<HPComponent>().IsAlive() );
    }

    void OnSkillInSideMagicCircle(PlayerSkill skill)
    {
        if (magicCircleDot.leadActivateDot && 
            magicCircleDot.leadActivateDot == magicCircleDot)
        {
            // The lead dot here is this tower's own dot; it receives this tower's MaxEnergy.
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(energyComp.MaxEnergy, true);
        }
    }

    void OnSpineAttack(AttackProp atkProp)
    {
        if (magicCircleDot.leadActivateDot)
        {
            // Whichever dot leads, possibly another tower, gains atkRcvEnergy for each attack prop
            // spawned.
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(atkRcvEnergy, false);
        }
    }

    public void SpawnPhoenix()
    {
        var spawnPrefab = PropManager.GetPropGO(EPropId.sv_phoenix_i);
        // The first phoenix appears at the circle centre; later ones are offset by a random point
        // within radius 1.
        var spawnPos = magicCircleDot.magicCircle.position + (spawnedPhoenix.Count <= 0 ? Vector3.zero : (Vector3)UnityEngine.Random.insideUnitCircle);
        var go = GameManager.Instance.Spawn(spawnPrefab, spawnPos);
        var hpComp = go.GetComponent<HPComponent>();
        hpComp.OnDie += RemovePhoenix;

        var buffComp = go.GetComponent<BuffComponent>();

        // Copies the tower's currently active forwarded buffs so a new phoenix matches earlier
        // ones.
        foreach (var buff in this.buffComp.InBuff)
        {
            if (buff.id == EBuffId.cardbf_atkDmgOffset ||
                buff.id == EBuffId.cardbf_atkSpdOffset ||
                buff.id == EBuffId.cafdbf_phoenixSurviveTime ||
                buff.id == EBuffId.cardbf_atkOrSearchRangeOffset)
            {
                buffComp.AddBuff(buff);
            }
        }

        spawnedPhoenix.Add(go);
    }

    public void RemovePhoenix(FHitInfo info)
    {
        var hpComp = info.reciever.GetComponent<HPComponent>();
        // Detaches the handler attached in SpawnPhoenix before the dead phoenix's buffs are reset
        // and it leaves the list.
        hpComp.OnDie -= RemovePhoenix;
        var buffComp = info.reciever.GetComponent<BuffComponent>();
        buffComp.HardResetInBuff();
        spawnedPhoenix.TryRemove(info.reciever);
    }
}
