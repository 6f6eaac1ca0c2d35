/*
 * Makes a servant copy itself when its attack action spawns a prop. A servant that is not itself a
 * copy and has full energy spends all of it and makes duplicateCount copies. Then each chance in
 * AtkDuplicatePssblt gets its own roll for one more copy. Copies never duplicate further. Buffs
 * tune the copies' duration override, the fixed count and the list of chances, and revival applies
 * a clone of suicideDecCd.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(EnergyComponent))]
[RequireComponent(typeof(BuffComponent))]
[RequireComponent(typeof(AIController))]
public class Fencer : SerializedMonoBehaviour
{
    public FBuffOvrdInfo duplicationBf;
    public int atkActionId;
    public int duplicateCount;
    private AIActionSpineAttack atkAction;
    private BuffComponent buffComp;
    private EnergyComponent energyComp;
    private AIController aiCtrl;
    private Servant servant;
    /// <summary>
    /// Holds one entry per active atkPssbltDuplicate buff. Equal values can appear more than once
    /// and are removed one at a time.
    /// </summary>
    private List<float> atkDuplicatePssblt;

    /// <summary>
    /// Created on first use, so adding, removing and iterating all work before any buff arrives.
    /// </summary>
    List<float> AtkDuplicatePssblt { get
        {
            if (atkDuplicatePssblt == null)
            {
                atkDuplicatePssblt = new List<float>();
            }
            return atkDuplicatePssblt;
        } }
    FBuff suicideDecCd;

    void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        servant = GetComponent<Servant>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl.OnRevive += OnRevive;
        aiCtrl.OnSetNewAction += OnSetNewAction;
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        // A template buff. Only Clone results are applied, never this object itself.
        suicideDecCd = new FBuff()
        {
            id = EBuffId.skbf_suicideDecSkillCd,
            duration = 999,
            val = 0,
        };
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        if(servant.isDuplication == false)
        {
            // An EnergyPctg of 1 or more counts as full. The whole MaxEnergy is spent, so the next
            // burst needs a full refill.
            if (energyComp.EnergyPctg >= 1)
            {
                energyComp.CostEnergy(energyComp.MaxEnergy);
                for (int i = 0; i < duplicateCount; ++i)
                {
                    Duplicate();
                }
            }


            // Iterates over a copy, so buffs added or removed during duplication don't change the
            // list mid-loop. With chances 0.1 and 0.3 there are two independent rolls, giving up
            // to two extra copies.
            foreach (var pssblt in AtkDuplicatePssblt.ToList())
            {
                if (UnityEngine.Random.value < pssblt)
                {
                    Duplicate();
                }
            }
        }
    }

    void Duplicate()
    {
                    var dup = servant.barrack.DuplicateServant(duplicationBf);
                    var dupBfComp = dup.GetComponent<BuffComponent>();
                    // The copy gets the cooldown buff only when its val is above zero.
                    if (suicideDecCd != null &&suicideDecCd.val > 0)
                    {
                        dupBfComp.AddBuff(suicideDecCd.Clone());
                    }
    }
    void OnSetNewAction(AIAction aiAct)
    {
    }

    void OnRevive()
    {
        buffComp.AddBuff(suicideDecCd.Clone());
    }

    void OnEnable()
    {
        UpdateEx.NextFrameRun(() =>
        {
            // Deferred one frame through UpdateEx.NextFrameRun. Duplicates hide their energy
            // slider.
            energyComp.bHideSlider = aiCtrl.aiInfo.ownerServant.isDuplication;
        });
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incDuplicationDuration)
        {
            duplicationBf.ovrdDuration += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkPssbltDuplicate)
        {
            AtkDuplicatePssblt.Add(buff.val);
        }
        else if(buff.id == EBuffId.cardbf_extraDuplication)
        {
            // Truncated to an int. Removal subtracts the same truncated amount, so the count
            // returns to its earlier value.
            duplicateCount += (int)buff.val;
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incDuplicationDuration)
        {
            duplicationBf.ovrdDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkPssbltDuplicate)
        {
            // List.Remove drops the first entry equal to the value. That is enough, because equal
            // entries are interchangeable.
            AtkDuplicatePssblt.Remove(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_extraDuplication)
        {
            duplicateCount -= (int)buff.val;
        }
    }
}
