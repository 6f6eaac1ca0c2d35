/*
 * Ties an air-force servant's AI to card buffs. One buff shifts the recover-energy action's
 * revEnergy and keeps three energy-threshold requirements in step with it. Another buff adds a
 * fear chance to the sub prop that each attack prop spawns. Awake looks everything up by fixed ids
 * and subscribes to the buff and attack events, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServantAirforce : MonoBehaviour
{
    /// <summary>
    /// Requirements looked up by ids 4, 6 and 21; all three get the same percent whenever the
    /// energy-cost buff changes.
    /// </summary>
    List<AIRequireEnergyMoreThan> aiRequireList = new List<AIRequireEnergyMoreThan>();
    EnergyComponent energyComp;
    BuffComponent buffComp;
    AIController aiCtrl;
    int energyMoreThanId1 = 4;
    int energyMoreThanId2 = 6;
    int energyMoreThanId3 = 21;
    int rcvActionId = 3;
    int atkActionId = 4;
    AIActionRecoverEnergy aiRcvAction;
    AIActionSpineAttack atkAction;
    float fearPossibility = 0;
    /// <summary>
    /// The excess over -1 that was cut off when revEnergy went above zero, kept so a later add or
    /// remove can restore the true sum.
    /// </summary>
    float revEnergyClamped = 0;
    AttackProp lastAtkProp;

    private void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        if (buffComp)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl = GetComponent<AIController>();
        if (aiCtrl)
        {
            aiRequireList = new List<AIRequireEnergyMoreThan>();
            aiRequireList.Add(aiCtrl.GetRequirementById(energyMoreThanId1) as AIRequireEnergyMoreThan);
            aiRequireList.Add(aiCtrl.GetRequirementById(energyMoreThanId2) as AIRequireEnergyMoreThan);
            aiRequireList.Add(aiCtrl.GetRequirementById(energyMoreThanId3) as AIRequireEnergyMoreThan);
            aiRcvAction = aiCtrl.GetActionById(rcvActionId) as AIActionRecoverEnergy;
            atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        }
        if (atkAction != null)
        {
            atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        }
    }
    private void OnDestroy()
    {
        if (buffComp)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        if (atkAction != null)
        {
            atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        }
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        lastAtkProp = atkProp;
        atkProp.OnSpawnSubAtkProp += SpawnExplosionAtkProp;
    }

    /// <summary>
    /// Runs when the remembered attack prop spawns its sub prop; atkProp here is that sub prop, and
    /// the handler detaches itself first.
    /// </summary>
    void SpawnExplosionAtkProp(AttackProp atkProp)
    {
        if (lastAtkProp)
        {
            lastAtkProp.OnSpawnSubAtkProp -= SpawnExplosionAtkProp;
        }
        lastAtkProp = null;
        if (fearPossibility > 0)
        {
            // Clearing first leaves the sub prop with only the fear buff, using the summed
            // fearPossibility as its chance.
            atkProp.AtkPropBuffInfoList.Clear();
            atkProp.AtkPropBuffInfoList.Add(new FBuffOvrdInfo() { id = EBuffId.dbf_fear, ovrdPossibility = fearPossibility });
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_airForceDecEnergyCost)
        {
            // Folds the earlier excess back in before clamping again; e.g. revEnergy -10 and buff
            // val 12 give 2, so revEnergyClamped becomes 3 and revEnergy -1.
            aiRcvAction.revEnergy += buff.val + revEnergyClamped;
            revEnergyClamped = 0;
            if (aiRcvAction.revEnergy > 0f)
            {
                revEnergyClamped = aiRcvAction.revEnergy + 1;
                aiRcvAction.revEnergy = -1;
            }
            // Negated revEnergy as a fraction of max energy; revEnergy -10 with MaxEnergy 100
            // gives 0.1.
            float percent = -aiRcvAction.revEnergy / energyComp.MaxEnergy;
            foreach (var rqm in aiRequireList)
            {
                rqm.percent = percent;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkFearPossibilityOffset)
        {
            fearPossibility += buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_airForceDecEnergyCost)
        {
            // Subtracting val minus the stored excess undoes the add: from -1 with excess 3,
            // removing val 12 gives -1 - (12 - 3) = -10.
            aiRcvAction.revEnergy -= buff.val - revEnergyClamped;
            revEnergyClamped = 0;
            if (aiRcvAction.revEnergy > 0f)
            {
                revEnergyClamped = aiRcvAction.revEnergy + 1;
                aiRcvAction.revEnergy = -1;
            }
            float percent = -aiRcvAction.revEnergy / energyComp.MaxEnergy;
            // Lowered by 0.001 and floored at 0.001, so after a removal the threshold stays
            // positive.
            percent -= 0.001f;
            if (percent < 0.001f) {
                percent = 0.001f;
            }
            foreach (var rqm in aiRequireList)
            {
                rqm.percent = percent;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkFearPossibilityOffset)
        {
            fearPossibility -= buff.val;
        }
    }
}
