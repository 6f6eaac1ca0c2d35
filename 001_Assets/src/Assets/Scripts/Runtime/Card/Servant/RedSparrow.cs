/*
 * Modifies the attack props of a unit's invisible attack action. Card buffs add stun and jump
 * chances as list entries, grow a shared attack-prop scale offset, and scale the energy cost. On
 * each attack prop spawned by that action it rolls every stun and jump chance and attaches the
 * results. It then charges invisibleEnergyCost.
 */
using System.Collections.Generic;
using UnityEngine;

public class RedSparrow : MonoBehaviour
{
    public int ivsbAtkActionId;
    public float stunDuration = 3f;
    public float invisibleEnergyCost;
    List<float> stunPsbly = new List<float>();
    List<float> jumpPsbly = new List<float>();
    AIActionSpineAttack invisibleAtkAction;
    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;
    /// <summary>
    /// One FBuff instance is reused: buffs change its val, and the same object is attached to props
    /// while val is positive.
    /// </summary>
    FBuff atkPropScaleOffset;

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
        invisibleAtkAction = aiCtrl.GetActionById(ivsbAtkActionId) as AIActionSpineAttack;
        atkPropScaleOffset = new FBuff
        {
            id = EBuffId.basebf_atkPropScaleOffset,
            val = 0
        };
        // With no matching action nothing is subscribed, so none of the buff effects reach any
        // attack.
        if(invisibleAtkAction != null)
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
        if(invisibleAtkAction != null)
        {
            invisibleAtkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        }
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if(buff.id == EBuffId.cardbf_grenadeScaleOffset)
        {
            atkPropScaleOffset.val += buff.val;
        }
        else if(buff.id == EBuffId.cardbf_grenadePsbltStun)
        {
            // Each stun or jump buff adds its own entry, so stacked buffs roll separately. Removal
            // drops the first entry with an equal value, so two buffs with the same value each
            // remove one entry.
            stunPsbly.Add(buff.val);
        }
        else if(buff.id == EBuffId.cardbf_grenadePsbltJump)
        {
            jumpPsbly.Add(buff.val);
        }
        else if(buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            // The cost scale multiplies on add and divides on remove: cost 20 with a 0.5 buff
            // becomes 10 and returns to 20.
            invisibleEnergyCost *= buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if(buff.id == EBuffId.cardbf_grenadeScaleOffset)
        {
            atkPropScaleOffset.val -= buff.val;
        }
        else if(buff.id == EBuffId.cardbf_grenadePsbltStun)
        {
            stunPsbly.Remove(buff.val);
        }
        else if(buff.id == EBuffId.cardbf_grenadePsbltJump)
        {
            jumpPsbly.Remove(buff.val);
        }
        else if(buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            invisibleEnergyCost /= buff.val;
        }
    }

    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        FBuffOvrdInfo bufent = new FBuffOvrdInfo
        {
            id = EBuffId.dbf_dizzy,
            ovrdDuration = 0,
        };
        // Each successful stun roll adds stunDuration, so two chances of 0.5 that both succeed
        // give 6 seconds of dizziness at the default 3. The buff is attached only if at least one
        // roll succeeds.
        foreach (var item in stunPsbly)
        {
            if(Random.value < item)
            {
                bufent.ovrdDuration += stunDuration;
            }
        }
        if(bufent.ovrdDuration > 0)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(bufent);
        }
        int jumpNum = 0;
        foreach (var item in jumpPsbly)
        {
            if(Random.value < item)
            {
                jumpNum++;
            }
        }
        // parabolaJumpNum is set only when a roll succeeds; otherwise the prop keeps its own
        // value.
        if(jumpNum > 0)
        {
            atkProp.parabolaJumpNum = jumpNum;
        }
        if(atkPropScaleOffset.val > 0)
        {
            atkProp.AtkPropModBuffList.Add(atkPropScaleOffset); 
        }
        // Energy is charged for every prop this action spawns, after the buffs are attached.
        energyComp.CostEnergy(invisibleEnergyCost);
    }
}
