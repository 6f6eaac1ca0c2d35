/*
 * Applies card buffs to an assassin servant's invisible attack. These buffs give stacked
 * shock-wave chances, a multiplier on that attack's energy cost, and a slow debuff that is
 * attached only once its value drops below 1. Each spawned attack prop rolls every shock-wave
 * chance separately. Each success spawns a wave along the attack direction and costs energy, and
 * leaving the attack costs energy again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServantAssasin : MonoBehaviour
{
    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;
    public AttackProp shockWaveAtkProp;
    /// <summary>
    /// One entry per active shock-wave buff; removal drops the first entry equal to the buff's
    /// value, so equal values from different buffs are interchangeable.
    /// </summary>
    List<float> shockWavePsbly = new List<float>();
    public int atkActionId;
    AIActionSpineAttack invisibleAtkAction;
    public float invisibleEnergyCost = 0f;
    FBuffOvrdInfo atkSlowBf;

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
        if (aiCtrl != null)
        {
            aiCtrl.OnExitAction += OnExitAction;
        }
        invisibleAtkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        // ovrdVal starts at 1 and is multiplied by each slow buff; while it stays at 1 the debuff
        // is never attached.
        atkSlowBf = new FBuffOvrdInfo() { id = EBuffId.dbf_assasinSlow, ovrdDuration = 2f, ovrdVal = 1f };
        if (invisibleAtkAction != null)
        {
            invisibleAtkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        }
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
        if (buff.id == EBuffId.cardbf_assasinPsbltShockWave)
        {
            shockWavePsbly.Add(buff.val);
            return;
        }
        if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            // Multiplied on add and divided on remove, so buffs undo in any order: 0.5 then 0.8
            // gives 0.4 of the base cost.
            invisibleEnergyCost *= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_assasinAtkSlow)
        {
            atkSlowBf.ovrdVal *= buff.val;
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_assasinPsbltShockWave)
        {
            shockWavePsbly.Remove(buff.val);
            return;
        }
        if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            invisibleEnergyCost /= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_assasinAtkSlow)
        {
            atkSlowBf.ovrdVal /= buff.val;
        }
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        foreach (var p in shockWavePsbly)
        {
            if (Random.value < p)
            {
                var newAtkProp = GameManager.Instance.Spawn(shockWaveAtkProp.gameObject, transform.position).GetComponent<AttackProp>();
                Vector3 dir = atkProp.newDir.normalized;
                var bnd = aiCtrl.GetSearchBound();
                // Range is the mean of the search bound's width and height, e.g. 10 by 6 gives 8.
                newAtkProp.maxRange = (bnd.size.x + bnd.size.y) * 0.5f;
                newAtkProp.SetupAllProp(transform, invisibleAtkAction.AtkPrm, null, dir, null);
                if (atkSlowBf.ovrdVal < 1f)
                {
                    newAtkProp.ExtraAtkPropBuffInfoList.Add(atkSlowBf);
                }
                // Charged once per wave that spawns, so two successful rolls cost twice.
                energyComp.CostEnergy(invisibleEnergyCost);
            }
        }
        if (atkSlowBf.ovrdVal < 1f)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(atkSlowBf);
        }
    }
    void OnExitAction(AIAction action)
    {
        if (action == invisibleAtkAction)
        {
            // Charged each time the invisible attack ends, on top of the per-wave cost in
            // OnSpawnAtkProp.
            energyComp.CostEnergy(invisibleEnergyCost);
        }
    }
}
