/*
 * Turns card buffs into modifiers attached to each laser prop the tower fires. Awake builds four
 * accumulators: a reflect-by-barrier buff pointing at reflectLaser, clones of BuffManager's
 * intensify and overload multi-buffs with their first two sub-values zeroed, and a split damage
 * offset buff. OnAddBuff and OnRemoveBuff add card values into these accumulators and subtract
 * them again. OnSpawnAtkProp attaches a Clone() of each accumulator whose value is above zero to
 * the new prop's AtkPropModBuffList.
 */
using System.Linq;
using UIDesignSaveData;
using UnityEngine;

public class HolyFlame : MonoBehaviour
{
    public AttackProp reflectLaser;

    BuffComponent buffComp;
    AIController aiCtrl;
    AIActionSpineAttack atkAction;

    FBuff reflectByBarrierBuff;

    FMultiBuff intensifyBf;
    FMultiBuff overloadBf;

    FBuff dmgOffsetBySplitBf;

    void Awake()
    {
        buffComp = GetComponent<BuffComponent>();

        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl = GetComponent<AIController>();
        // Finds the attack action by type rather than by id.
        atkAction = (AIActionSpineAttack)aiCtrl.GetActionOfType<AIActionSpineAttack>();
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        reflectByBarrierBuff = new FBuff
        {
            id = EBuffId.atkprpbf_reflectByBarrier,
            atkProp = reflectLaser
        };

        intensifyBf = (BuffManager.Instance.BuffDict[EBuffId.cardbf_bdIntensify] as FMultiBuff).Clone() as FMultiBuff;
        // Zeroing keeps the template's shape but gives it no effect until laser card buffs add to
        // it. Only indices 0 and 1 are adjusted.
        intensifyBf.subBuffs[0].val = 0;
        intensifyBf.subBuffs[1].val = 0;

        overloadBf = (BuffManager.Instance.BuffDict[EBuffId.cardbf_bdOverload] as FMultiBuff).Clone() as FMultiBuff;
        overloadBf.subBuffs[0].val = 0;
        overloadBf.subBuffs[1].val = 0;

        dmgOffsetBySplitBf = new FBuff
        {
            id = EBuffId.atkprpbf_mDmgOffsetBySplit,
            val = 0
        };
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        if (reflectByBarrierBuff.val > 0)
        {
            atkProp.AtkPropModBuffList.Add(reflectByBarrierBuff.Clone());
        }

        // Attached when any sub-value is positive. For example, an intensify card adding 0.2 to
        // index 0 and 0 to index 1 is enough.
        if (intensifyBf.subBuffs.Any(b => b.val > 0))
        {
            atkProp.AtkPropModBuffList.Add(intensifyBf.Clone());
        }

        if (overloadBf.subBuffs.Any(b => b.val > 0))
        {
            atkProp.AtkPropModBuffList.Add(overloadBf.Clone());
        }

        if (dmgOffsetBySplitBf.val > 0)
        {
            atkProp.AtkPropModBuffList.Add(dmgOffsetBySplitBf.Clone());
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_holyFlameRefract)
        {
            this.reflectByBarrierBuff.val += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_bdIntensifyLaser && buff is FMultiBuff)
        {
            // Only multi-buffs are handled here. Their first two sub-values are added index by
            // index into the accumulator, and removal subtracts the same pair.
            FMultiBuff subCarBf = buff as FMultiBuff;
            this.intensifyBf.subBuffs[0].val += subCarBf.subBuffs[0].val;
            this.intensifyBf.subBuffs[1].val += subCarBf.subBuffs[1].val;
        }
        else if (buff.id == EBuffId.cardbf_bdOverloadLaser && buff is FMultiBuff)
        {
            FMultiBuff subCarBf = buff as FMultiBuff;
            this.overloadBf.subBuffs[0].val += subCarBf.subBuffs[0].val;
            this.overloadBf.subBuffs[1].val += subCarBf.subBuffs[1].val;
        }
        else if (buff.id == EBuffId.atkprpbf_mDmgOffsetBySplit)
        {
            this.dmgOffsetBySplitBf.val += buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_holyFlameRefract)
        {
            this.reflectByBarrierBuff.val -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_bdIntensifyLaser && buff is FMultiBuff)
        {
            FMultiBuff subCarBf = buff as FMultiBuff;
            this.intensifyBf.subBuffs[0].val -= subCarBf.subBuffs[0].val;
            this.intensifyBf.subBuffs[1].val -= subCarBf.subBuffs[1].val;
        }
        else if (buff.id == EBuffId.cardbf_bdOverloadLaser && buff is FMultiBuff)
        {
            FMultiBuff subCarBf = buff as FMultiBuff;
            this.overloadBf.subBuffs[0].val -= subCarBf.subBuffs[0].val;
            this.overloadBf.subBuffs[1].val -= subCarBf.subBuffs[1].val;
        }
        else if (buff.id == EBuffId.atkprpbf_mDmgOffsetBySplit)
        {
            this.dmgOffsetBySplitBf.val -= buff.val;
        }
    }
}
