/*
 * Turns a tower's attack into a manic burst once its energy is full. Awake hooks the action picked
 * by atkActionId, so every prop it spawns passes through OnSpawnAtkProp. At full energy that
 * handler queues the transformation animation and spawns the manic prop. When card buffs grant
 * extra targets it also spawns a second prop, then drains all energy. Card buffs added to or
 * removed from the BuffComponent raise or lower the manic duration, attack speed and extra target
 * count, and each removal subtracts what its matching add contributed.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class FuriousWarrior : SerializedMonoBehaviour
{
    
    public int atkActionId = 0;

    
    public AttackProp extraManicAtkProp;

    
    public AttackProp manicAtkProp;

    
    public FAtkParam manicParam;

    
    public float manicAtkSpd = 0;

    
    public float manicBleeding = 0;

    
    public AIActionPlayAnim manicAnimAction;

    AIActionSpineAttack atkAction;
    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;

    /// <summary>
    /// Sum of cardbf_extraManicTarget values. The extra prop is spawned only while this is above
    /// zero, and its MaxTargetNum is set to this count.
    /// </summary>
    int extraManicTarget = 0;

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

        aiCtrl.OnSetNewAction += OnSetNewAction;

        // The action found by atkActionId must be an AIActionSpineAttack, because its
        // OnSpawnAtkProp is subscribed on the next line.
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
    }

    void ModSpecialAtkProp(AttackProp atkProp)
    {
        // Wraps the prop's first buff info in an FMultiBuffOvrdInfo built from it, then appends
        // two overrides, manicAtkSpd and then manicBleeding, using their values at spawn time. The
        // list must hold at least one entry.
        atkProp.AtkPropBuffInfoList[0] = new FMultiBuffOvrdInfo(atkProp.AtkPropBuffInfoList[0]);
        (atkProp.AtkPropBuffInfoList[0] as FMultiBuffOvrdInfo).subBuffInfoList.Add(new FBuffOvrdInfo
        {
            ovrdVal = manicAtkSpd
        });
        (atkProp.AtkPropBuffInfoList[0] as FMultiBuffOvrdInfo).subBuffInfoList.Add(new FBuffOvrdInfo
        {
            ovrdVal = manicBleeding
        });
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        // An EnergyPctg of 1 or more counts as full. The prop passed in is not touched, so the
        // manic props come on top of it.
        if (energyComp.EnergyPctg >= 1)
        {
            // 不管有无SpecialAtk，都要播放变形动画
            aiCtrl.actionQueue.Enqueue(manicAnimAction);

            // 生成特殊AtkProp
            AttackProp specialProp = GameManager.Instance.Spawn(manicAtkProp.gameObject, transform.position).GetComponent<AttackProp>();
            ModSpecialAtkProp(specialProp);
            specialProp.SetupAllProp(transform, manicParam, transform);

            if (extraManicTarget > 0)
            {
                var extraProp = GameManager.Instance.Spawn(extraManicAtkProp.gameObject, transform.position).GetComponent<AttackProp>();
                extraProp.MaxTargetNum = extraManicTarget;
                ModSpecialAtkProp(extraProp);
                extraProp.SetupAllProp(transform, manicParam);
            }
            
            // Costs MaxEnergy, so the next burst needs the bar refilled from empty.
            energyComp.CostEnergy(energyComp.MaxEnergy);
        }
    }

    void OnSetNewAction(AIAction aiAct)
    {

    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incManicDuration)
        {
            this.manicParam.buffDuration += buff.val;            
        }
        else if (buff.id == EBuffId.cardbf_incManicAtkSpd)
        {
            this.manicAtkSpd += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_extraManicTarget)
        {
            this.extraManicTarget += (int)buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incManicDuration)
        {
            this.manicParam.buffDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_incManicAtkSpd)
        {
            this.manicAtkSpd -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_extraManicTarget)
        {
            this.extraManicTarget -= (int)buff.val;
        }
    }
}
