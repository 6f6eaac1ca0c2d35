/*
 * Base for area skills that fire through a SkillCircle and spawn attack props from the
 * SkillEffects list. Per-effect props and attack parameters come from GetAtkProp and GetAtkPrm,
 * which subclasses override. GetDamage sums those parameters with upgrade offsets. Setup resets
 * the damage and buff scales to 1, and EndSkill stops and despawns a live circle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;


public class PlayerSkillPlaceSkill : PlayerSkill
{
    public bool bCenterOnly;
    public Vector2 range; //技能范围
    public float delay; //开始投掷时间
    public float interval; //释放间隔
    public bool bLandOnly; //是否仅生成在大地块上
    public LayerMask activeLayer; //技能激活层（如带`SkillArea标签的GameObject层）

    [HideInInspector] public SkillCircle skillCircle; //技能对象
    [HideInInspector] public float scalePortion; //技能伤害比例（各技能生成物件的伤害比例）
    [HideInInspector] public float buffValueScale; //技能buff数值比例

    public List<PropParamPair> SkillEffects = new();

    public override void Setup()
    {
        base.Setup();
        buffValueScale = 1;
        scalePortion = 1;
    }

    /// <summary>
    /// 获取元素拥有者的Transform（部分技能元素存在攻击code上限，使用技能拥有者作为Tsfm以突破效果）
    /// </summary>
    public virtual Transform GetAtkPropOwner()
    {
        return PlayerController.Instance.transform;
    }

    /// <summary>
    /// 获取技能效果元素数
    /// </summary>
    public virtual int GetSkillEffectNum()
    {
        // A null list still reports one effect.
        if (SkillEffects == null)
            return 1;
        return SkillEffects.Count;
    }

    /// <summary>
    /// 根据index获取SkillEffects物件
    /// </summary>
    public virtual GameObject GetAtkProp(int index)
    {
        if (!SkillEffects[index].active)
            return null;
        return SkillEffects[index].atkProp;
    }

    /// <summary>
    /// 根据index获取SkillEffects伤害参数
    /// </summary>
    public virtual FAtkParam GetAtkPrm(int index)
    {
        // An inactive entry contributes an empty parameter set.
        if (!SkillEffects[index].active)
            return new FAtkParam();
        //修改的是技能参数，而非元素参数(如buckshot) 故不用修改
        if (BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.dpct_tcbf_incSkillDmg))
        {
            var atkParam = SkillEffects[index].atkParam;
            atkParam.Damage *= BuffManager.Instance.GetBuffById(EBuffId.dpct_tcbf_incSkillDmg).val;
            atkParam.MDamage *= BuffManager.Instance.GetBuffById(EBuffId.dpct_tcbf_incSkillDmg).val;
            return atkParam;
        }
        else if (durationScale != 1 || buffValueScale != 1)
        {
            // Buff duration and value are scaled only when a scale differs from 1.
            var atkParam = SkillEffects[index].atkParam;
            atkParam.buffDuration *= durationScale;
            atkParam.buffVal *= buffValueScale;
            return atkParam;
        }

        return SkillEffects[index].atkParam;
    }

    /// <summary>
    /// 获取总伤害
    /// </summary>
    /// <returns></returns>
    public virtual float GetDamage()
    {
        float dpt = 0;
        for (int i = 0; i < SkillEffects.Count; i++)
        {
            var param = GetAtkPrm(i);
            dpt += param.Damage + param.MDamage;
        }

        foreach (var ssup in pssblUpgrades)
        {
            if (ssup is AtkPropUpgrade)
            {
                // Each AtkPropUpgrade adds its offset once per count; a Damage offset of 10 at
                // count 3 adds 30.
                dpt += ((AtkPropUpgrade)ssup).atkParamOffset.Damage * ssup.currentCount;
                dpt += ((AtkPropUpgrade)ssup).atkParamOffset.MDamage * ssup.currentCount;
            }
        }

        return dpt;
    }


    /// <summary>
    /// 结束技能
    /// </summary>
    public override void EndSkill()
    {
        // Only a circle that is still active is stopped and despawned.
        if (skillCircle && skillCircle.gameObject.activeSelf)
        {
            skillCircle.EndFire();
            GameManager.Instance.Despawn(skillCircle.transform);
        }

        base.EndSkill();
    }
}
