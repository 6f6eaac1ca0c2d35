/*
 * Links an AI unit to its buffs. In Awake it looks up three actions on the AIController by id and
 * subscribes to action changes, to buff add and remove, and to the special attack's prop spawn.
 * Buffs raise the search action's target count, lengthen a paralysis override that is attached to
 * special-attack props, and build a chance that a newly chosen normal attack is swapped for
 * spAtkAct. OnDestroy undoes the subscriptions, so these components must still be reachable then.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using Assert = UnityEngine.Assertions.Assert;

[RequireComponent(typeof(AIController))]
public class Darter : SerializedMonoBehaviour
{
    /// <summary>
    /// Resolved once in Awake. Each id must name an action of the matching type, because the direct
    /// casts there throw on any other type.
    /// </summary>
    public int searchTgtActId;
    public int specialAtkActId;
    public int normalAtkActId;
    public AIActionSpineAttack spAtkAct = null;

    AIActionSearchMultiTarget _searchTgtAct;
    AIActionSpineAttack _specialAtkAct;
    AIActionSpineAttack _normalAtkAct;
    BuffComponent _buffComp;
    FBuffOvrdInfo _palsyBuff;
    
    /// <summary>
    /// A chance from 0 to 1 that the normal attack is replaced. Stacked buffs combine as
    /// independent chances, as OnAddBuff shows.
    /// </summary>
    float atkShootPssblt;
    AIController aiCtrl;

    void Awake()
    {
        aiCtrl = GetComponent<AIController>();
        aiCtrl.OnSetNewAction += OnSetNewAction;
        _searchTgtAct = (AIActionSearchMultiTarget)aiCtrl.GetActionById(searchTgtActId);
        _specialAtkAct = (AIActionSpineAttack)aiCtrl.GetActionById(specialAtkActId);
        _specialAtkAct.OnSpawnAtkProp += SpawnSpecialAtkProp;
        _normalAtkAct = (AIActionSpineAttack)aiCtrl.GetActionById(normalAtkActId);
        _buffComp = GetComponent<BuffComponent>();
        if (_buffComp == null)
        {
            Debug.LogError("Cannot find buff comp");
        }

        _buffComp.OnAddBuff += OnAddBuff;
        _buffComp.OnRemoveBuff += OnRemoveBuff;
        _palsyBuff = new FBuffOvrdInfo();
        _palsyBuff.id = EBuffId.dbf_paralysis01;
    }

    void OnDestroy()
    {
        _specialAtkAct.OnSpawnAtkProp -= SpawnSpecialAtkProp;
        _buffComp.OnAddBuff -= OnAddBuff;
        _buffComp.OnRemoveBuff -= OnRemoveBuff;
        aiCtrl.OnSetNewAction -= OnSetNewAction;
    }

    void OnSetNewAction(AIAction aIAction)
    {
        // Runs right after the controller picks an action. Only the normal attack is replaced, and
        // only when spAtkAct is assigned.
        if(aIAction == _normalAtkAct && UnityEngine.Random.value < atkShootPssblt && spAtkAct != null)
        {
            aiCtrl.SetCurrentAction(spAtkAct);
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_darterCountOffset)
        {
            _searchTgtAct.targetNum += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_darterPalsy)
        {
            _palsyBuff.ovrdDuration += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_darterAtkPssbltUseSkill)
        {
            // Combining the values as independent chances keeps the result below 1. With 0.2
            // already held and a buff of 0.5, 0.2 + 0.8 * 0.5 gives 0.6. The zero branch gives the
            // same value as the formula.
            if (atkShootPssblt == 0)
            {
                atkShootPssblt = buff.val;
            }
            else
            {
                atkShootPssblt += (1 - atkShootPssblt) * buff.val;
            }
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_darterCountOffset)
        {
            _searchTgtAct.targetNum -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_darterPalsy)
        {
            _palsyBuff.ovrdDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_darterAtkPssbltUseSkill)
        {
            // Reverses the combination from OnAddBuff: (0.6 - 0.5) / (1 - 0.5) takes 0.6 back to
            // 0.2. A value of 1 or more would make the divisor zero or negative, so the chance is
            // reset to 0 instead.
            if (buff.val >= 1)
            {
                atkShootPssblt = 0;
            }
            else
            {
                atkShootPssblt = (atkShootPssblt - buff.val) / (1 - buff.val);
            }
        }
    }

    /// <summary>
    /// Each special-attack prop gets the paralysis override appended to its extra buff list, with
    /// whatever duration the palsy buffs have built up.
    /// </summary>
    void SpawnSpecialAtkProp(AttackProp atkProp)
    {
        atkProp.ExtraAtkPropBuffInfoList.Add(_palsyBuff);
    }
}
