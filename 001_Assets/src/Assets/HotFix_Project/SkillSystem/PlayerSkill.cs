/*
 * Holds the runtime state of a player skill. BeginSkill marks it active and loads lastUseTime with
 * the scaled cooldown. TickSkill counts that timer down only while a wave is running or in the
 * test scene, ends the effect once duration has elapsed, and clears bCooldown when the timer
 * reaches zero. CDPctg turns the remaining time into 0–1 progress, which AbleToCast checks. The id
 * is found by looking this instance up in SkillManager's dictionary, and that id builds the
 * localization keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MEC;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 玩家技能基类
/// </summary>
public class PlayerSkill
{
    //技能界面数据
    public Sprite img; //技能图标
    public string info; //技能描述


    public int price; //技能购买价格

    //技能运行时数据
    [HideInInspector] public bool bActive; //技能是否被激活/正在运行
    [HideInInspector] public bool bCooldown; //技能正在冷却
    [HideInInspector] public UnityAction OnSkillCdEnd; //技能冷却结算时回调
    public ModableValue coolDown; //技能CD
    public float duration; //技能生效持续时间

    public float lastUseTime; //技能使用剩余时间
    [HideInInspector] public float durationScale; //技能时间缩放 适当情况下（如补给站CD减少20%）进行缩放
    public GameObject beginFX; //技能释放前特效（适配略过所有启动等待的反馈机制）

    /// <summary>
    /// Reverse lookup over SkillDict by reference; returns ESkillId.none if this instance is not
    /// registered.
    /// </summary>
    public ESkillId id
    {
        get
        {
            var skillId = ESkillId.none;
            foreach (var pair in SkillManager.Instance.SkillDict)
            {
                if (pair.Value == this)
                {
                    skillId = pair.Key;
                    break;
                }
            }

            return skillId;
        }
    }

    //判断技能是否可放
    public virtual bool AbleToCast()
    {
        return CDPctg() >= 1;
    }


    /// <summary>
    /// 初始化技能
    /// </summary>
    public virtual void Setup()
    {
        durationScale = 1;
    }

    /// <summary>
    /// 开始执行技能
    /// </summary>
    public virtual void BeginSkill()
    {
        bActive = true;
        bCooldown = true;
        // Example: coolDown 20 with CDMod 0.8 gives 16 seconds until CDPctg reaches 1.
        lastUseTime = coolDown * SkillManager.Instance.CDMod;
        SkillManager.Instance.OnSkillBegin?.Invoke(this);
    }

    public virtual float CDPctg()
    {
        // Example: 4 of 16 seconds left gives 1 - 0.25 = 0.75; ratios outside 0–1 are clamped.
        return 1 - Mathf.Clamp01(lastUseTime / (coolDown * SkillManager.Instance.CDMod));
    }

    public virtual void TickSkill()
    {
        if (bCooldown)
        {
            //减少技能时间(波次进行时)
            if ((WaveManager.Instance.WaveCount > 0 && !WaveManager.Instance.breaking) ||
                (GameManager.Instance.SceneManager_TD != null &&
                 GameManager.Instance.SceneManager_TD is SceneManagerTest))
                lastUseTime -= Time.deltaTime;
            //结束技能
            if (coolDown*SkillManager.Instance.CDMod - lastUseTime >= duration * durationScale && bActive &&
                duration < 999)
                EndSkill();
            // Guarded by bCooldown, so OnSkillCdEnd fires once per cooldown.
            if (CDPctg() >= 1)
            {
                bCooldown = false;
                OnSkillCdEnd?.Invoke();
            }
        }
    }

    /// <summary>
    /// 结束技能时回调
    /// </summary>
    public virtual void EndSkill()
    {
        bActive = false;
        SkillManager.Instance.OnSkillEnd?.Invoke(this);
    }

    /// <summary>
    /// 获取翻译后的技能名
    /// </summary>
    public string GetTranslatedName()
    {
        var name = LocalizationManager.GetTranslation(
                $"{ETranslateType.Skill}/{id}/{ETranslateType.SkillName}");
        // Falls back to the enum name when no translation exists.
        if (name == null) name = id.ToString();
        return name;
    }

    /// <summary>
    /// 获取翻译后的技能描述（修改则需要重载该方法）
    /// </summary>
    public string GetTranslatedInfo()
    {
        return LocalizationManager.GetTranslation($"{ETranslateType.Skill}/{id}/{ETranslateType.SkillInfo}") ?? info;
    }

    /// <summary>
    /// 获取翻译后的技能成长名字
    /// </summary>
    public string GetTranslatedUpgradeName(int index)
    {
        var name = LocalizationManager.GetTranslation(
            $"{ETranslateType.Skill}/{id}/{index}/{ETranslateType.SkillUgName}");
        if (name == null) name = id.ToString();
        return name;
    }

    /// <summary>
    /// 获取翻译后的技能成长描述
    /// </summary>
    public string GetTranslatedUpgradeInfo(int index)
    {
        var trSt = $"{ETranslateType.Skill}/{id}/{index}/{ETranslateType.SkillUgInfo}";
        var val = pssblUpgrades[index].GetValueChangeInfo();
        // index must be valid for pssblUpgrades; the untranslated fallback is the skill's own info
        // text.
        return (LocalizationManager.GetTranslation(trSt) ?? info) + "\n" + val;
    }

    public List<SkillUpgradeOption> pssblUpgrades = new(); //可能性:技能可提升的属性

    /// <summary>
    /// 技能升级事件 根据index引用该技能对应的可能性
    /// </summary>
    public void UpgradeByIndex(int index)
    {
        // Indexes past the end are ignored; InitUpgrade binds the option to this skill before
        // Upgrade applies it.
        if (pssblUpgrades.Count <= index) return;

        pssblUpgrades[index].InitUpgrade(this);
        pssblUpgrades[index].Upgrade();
    }

    public class PropParamPair
    {
        public GameObject atkProp; //技能释放时生成物件
        public FAtkParam atkParam; //技能释放时数值参数
        /// <summary>
        /// When false, PlayerSkillPlaceSkill returns a null prop and a default FAtkParam for this
        /// entry.
        /// </summary>
        public bool active = true; //技能本体是否具备该生成物件参数
    }
}
