/*
 * Turns card buffs on this unit's BuffComponent into changes to its AI actions and its own
 * counters, and undoes each change when the buff is removed. Awake looks up three actions by
 * inspector id, then hooks buff add and remove and the attack action's spawn event; OnDestroy
 * unhooks them. The add and remove handlers mirror each other per buff id, so a modifier must be
 * removed with the same value it was added with. Each attack prop the attack action spawns then
 * restores the accumulated energy amount.
 */
using MEC;
using UnityEngine;

public class ArmorMaster : MonoBehaviour
{
    [SerializeField]
    public int atkActionId;

    [SerializeField]
    public int addArmorToSelfActionId;

    [SerializeField]
    public int addArmorToFriendActionId;

    private BuffComponent buffComp;

    [SerializeField]
    public AttackProp enmFxAtkProp;

    [SerializeField]
    public FAtkParam enmFxAtkParam;

    EnergyComponent energyComp;
    AIController aiCtrl;
    AIActionSpineAttack atkAction;
    AIActionAddBuff addArmorToSelfAction;
    AIActionAddBuffImmediately addArmorToFriendAction;

    private FBuffOvrdInfo dmgReturnBuff;
    private FBuffOvrdInfo dynamicArmorBuff;

    /// <summary>
    /// These are summed from buff values, except atkTriggerAddArmorPssblt, which stacks as a
    /// probability.
    /// </summary>
    private float atkRcvEnergy;
    private float atkTriggerAddArmorPssblt;
    private float blastShieldMultiplier;

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        energyComp = GetComponent<EnergyComponent>();
        if (buffComp)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        // The `as` casts give null when an id names an action of another class, so the inspector
        // ids must match these action types; the attack action is used on the next line.
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        addArmorToSelfAction = aiCtrl.GetActionById(addArmorToSelfActionId) as AIActionAddBuff;
        addArmorToFriendAction = aiCtrl.GetActionById(addArmorToFriendActionId) as AIActionAddBuffImmediately;
    }

    private void OnDestroy()
    {
        if (buffComp)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_armorMasterDmgReturn)
        {
            if (dmgReturnBuff == null)
            {
                // Created on the first damage-return card and only accumulated afterwards; its
                // duration is the self-armor action's duration copied at this moment, so later
                // duration offsets do not reach it.
                dmgReturnBuff = new FBuffOvrdInfo()
                {
                    id = EBuffId.bf_dmgReturn,
                    ovrdVal = 0f,
                    ovrdDuration = addArmorToSelfAction.ovrdDuration,
                };
            }

            dmgReturnBuff.ovrdVal += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_dynamicArmor)
        {
            if (dynamicArmorBuff == null)
            {
                dynamicArmorBuff = new FBuffOvrdInfo()
                {
                    id = EBuffId.bf_modAtkDmgByShield,
                    ovrdVal = 0f,
                    ovrdDuration = addArmorToSelfAction.ovrdDuration,
                };
            }

            dynamicArmorBuff.ovrdVal += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorMasterTaunt)
        {
            // Edits the serialized AttackProp directly; the (int) cast truncates, so 1.7 adds 1,
            // and removal truncates the same way, which keeps the pair balanced.
            enmFxAtkProp.MaxTargetNum += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorDurationOffset)
        {
            addArmorToSelfAction.ovrdDuration += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyOffset)
        {
            atkRcvEnergy += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorMasterPssbltAddArmor)
        {
            // Chances stack as 1 - (1 - p)(1 - v): with p 0.2 and v 0.5 the result is 0.2 + 0.8 ×
            // 0.5 = 0.6. The zero branch gives what the formula would give for p = 0.
            if (atkTriggerAddArmorPssblt == 0f)
            {
                atkTriggerAddArmorPssblt = buff.val;
            }
            else
            {
                atkTriggerAddArmorPssblt += (1 - atkTriggerAddArmorPssblt) * buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_armorMasterBlastShield)
        {
            blastShieldMultiplier += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_concentrateSelfArmor)
        {
            // Moves armor from the friend skill to the self skill: each point of value adds two to
            // self and takes one from friend.
            addArmorToSelfAction.ovrdVal += 2 * buff.val;
            addArmorToFriendAction.ovrdVal -= 1 * buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorAddSkillArmor)
        {
            addArmorToSelfAction.ovrdVal += buff.val;
            addArmorToFriendAction.ovrdVal += buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_armorMasterDmgReturn)
        {
            // Relies on the matching add having run, since the override objects are only created
            // there.
            dmgReturnBuff.ovrdVal -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_dynamicArmor)
        {
            dynamicArmorBuff.ovrdVal -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorMasterTaunt)
        {
            enmFxAtkProp.MaxTargetNum -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorDurationOffset)
        {
            addArmorToSelfAction.ovrdDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyOffset)
        {
            atkRcvEnergy -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorMasterPssbltAddArmor)
        {
            // Inverts the stacking: (0.6 - 0.5) / (1 - 0.5) = 0.2 restores the earlier chance. A
            // value of 1 or more has no inverse because the divisor is zero or negative, so the
            // chance resets to 0.
            if (buff.val >= 1)
            {
                atkTriggerAddArmorPssblt = 0f;
            }
            else
            {
                atkTriggerAddArmorPssblt = (atkTriggerAddArmorPssblt - buff.val) / (1 - buff.val);
            }
        }
        else if (buff.id == EBuffId.cardbf_armorMasterBlastShield)
        {
            blastShieldMultiplier -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_concentrateSelfArmor)
        {
            addArmorToSelfAction.ovrdVal -= 2 * buff.val;
            addArmorToFriendAction.ovrdVal += 1 * buff.val;
        }
        else if (buff.id == EBuffId.cardbf_armorAddSkillArmor)
        {
            addArmorToSelfAction.ovrdVal -= buff.val;
            addArmorToFriendAction.ovrdVal -= buff.val;
        }
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        // Runs once per spawned attack prop, and only a positive total restores energy.
        if (atkRcvEnergy > 0)
        {
            energyComp.RecoverEnergy(atkRcvEnergy);
        }
    }
}
