/*
 * Turns card buffs on a servant into extra effects for one invisible attack action, looked up by
 * ivsbAtkActionId. Buff add and remove events keep four pieces of state in step: a shock wave
 * count, two lists of probabilities (extra targets and fear) and a scaled energy cost. Each time
 * that attack spawns its attack prop, OnSpawnAtkProp rolls the probabilities, sets the prop's
 * target count, spawns fear and shock wave props and spends energy. Awake must find the
 * AIController before any spawn, and OnDestroy removes the same subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServantKiller: MonoBehaviour
{
    private AIActionSpineAttack invisibleAtkAction;
    private BuffComponent buffComp;
    private EnergyComponent energyComp;
    private AIController aiCtrl;
    public int ivsbAtkActionId;
    public float fearDuration = 3;
    private int shockWaveCount;
    public float invisibleEnergyCost;
    public AttackProp shockWave;
    public AttackProp fear;
    /// <summary>
    /// Holds one entry per active buff, so two buffs with equal values stay as two entries, and
    /// List.Remove drops only one of them when a buff is removed.
    /// </summary>
    private List<float> extraKillPsbly = new List<float>();
    private List<float> fearPsbly = new List<float>();


    FBuffOvrdInfo fearBf;
    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        energyComp = GetComponent<EnergyComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        invisibleAtkAction = (aiCtrl.GetActionById(ivsbAtkActionId)) as AIActionSpineAttack;
        if (invisibleAtkAction != null)
        {
            invisibleAtkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        }
        fearBf = new FBuffOvrdInfo()
        {
            id = EBuffId.dbf_fear,
        };

    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        if (invisibleAtkAction != null)
        {
            invisibleAtkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        }
    }
    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_killerShockWave)
        {
            shockWaveCount += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_killerPsbltExtraTgt)
        {
            extraKillPsbly.Add(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_killerPsbltFear)
        {
            fearPsbly.Add(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            // The cost is multiplied on add and divided on remove, so two 0.5 buffs give a quarter
            // of the base cost, and removing either one brings it back to half.
            invisibleEnergyCost *= buff.val;
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_killerShockWave)
        {
            shockWaveCount -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_killerPsbltExtraTgt)
        {
            extraKillPsbly.Remove(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_killerPsbltFear)
        {
            fearPsbly.Remove(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            invisibleEnergyCost /= buff.val;
        }
    }
    void OnSpawnAtkProp(AttackProp atkProp)
    {
        int extraKillCount = 0;
        // Each passing roll adds one target and spends energy right away, on top of the cost spent
        // at the end; if one of two rolls passes, MaxTargetNum becomes 2 and energy is spent
        // twice.
        foreach (float psbly in extraKillPsbly)
        {
            if (UnityEngine.Random.value < psbly)
            {
                extraKillCount++;
                energyComp.CostEnergy(invisibleEnergyCost);
            }
        }
        if (extraKillCount > 0)
        {
            atkProp.MaxTargetNum = 1 + extraKillCount;
        }
        else
        {
            atkProp.MaxTargetNum = 1;
        }


        // fearBf is reused on every spawn, so its duration is reset before rolling; each passing
        // roll adds fearDuration, so two passes at the default 3 give 6 seconds of fear.
        fearBf.ovrdDuration = 0;
        foreach (float psbly in fearPsbly)
        {
            if (UnityEngine.Random.value < psbly)
            {
                fearBf.ovrdDuration += fearDuration;
            }
        }


        if (fearBf.ovrdDuration > 0)
        {
            var fearProp = GameManager.Instance.Spawn(fear.gameObject, atkProp.transform.position);
            AttackProp fearAtkProp = fearProp.GetComponent<AttackProp>();
            fearAtkProp.ExtraAtkPropBuffInfoList.Add(fearBf);
            fearAtkProp.SetupAllProp(transform, invisibleAtkAction.AtkPrm);
        }



        // Spawns one shock wave per point of shock wave buff value plus one per extra target, each
        // leaving the servant in a random direction.
        for (int i = 0; i < shockWaveCount + extraKillCount; i++)
        {
            var wave = GameManager.Instance.Spawn(shockWave.gameObject, transform.position);
            AttackProp prop = wave.GetComponent<AttackProp>();
            Vector2 offDir = UnityEngine.Random.insideUnitCircle;
            // The range is the mean of the search bound's width and height, so a bound of 8 by 4
            // gives 6.
            prop.maxRange = (aiCtrl.GetSearchBound().size.x + aiCtrl.GetSearchBound().size.y) * 0.5f;
            prop.SetupAllProp(transform, invisibleAtkAction.AtkPrm, null, offDir);
        }
        energyComp.CostEnergy(invisibleEnergyCost);
    }
}
