/*
 * Bundles the numbers an attack carries: flat damage, heal, force and magic damage,
 * health-percentage scaling, crit, buff values and a despawn time, serializable so Unity can edit
 * it, with sliders for the 0 to 1 fields. Mul scales the four flat amounts by another set and
 * takes the rest from it, while + adds fields together.
 */
using UnityEngine;

[System.Serializable]
public struct FAtkParam
{
    public float Damage;  // 物理伤害
    public float Heal; // 治疗
    public float Force; // 施力
    public float MDamage; // 魔法伤害
    // 根据自身属性比例产生伤害
    [Range(0f, 1f)] public float DmgHpPctg;
    [Range(0f, 1f)] public float HealHpPctg;
    [Range(0f, 1f)] public float CrtR; // 暴击率
    public float CrtD; // 暴击伤害 
    // 用于buff附属伤害计算与系统逻辑计算的相关值
    public float buffDuration; // buff 持续时间
    public float buffVal; // buff 增量值
    public float buffPsblty; // buff 概率
    public float autoDespawnTime; // 自动消失时间
    /// <summary>
    /// The four flat amounts get defaultVal and every other field stays zero, so passing 1 gives a
    /// value whose flat amounts leave Mul's products unchanged.
    /// </summary>
    public FAtkParam(float defaultVal)
    {
        // Assigning default first sets every field, which a struct constructor must do before it
        // returns.
        this = default(FAtkParam);
        Damage = defaultVal;
        Heal   = defaultVal;
        Force  = defaultVal;
        MDamage = defaultVal;
    }


    #region 操作符
    /// <summary>
    /// Compares all twelve fields with exact float equality, so a NaN in any field makes the two
    /// values unequal.
    /// </summary>
    public static bool operator ==(FAtkParam lhs, FAtkParam rhs)
    {
        if (lhs.Damage == rhs.Damage
            && lhs.Heal == rhs.Heal
            && lhs.Force == rhs.Force
            && lhs.MDamage == rhs.MDamage
            && lhs.DmgHpPctg == rhs.DmgHpPctg
            && lhs.HealHpPctg == rhs.HealHpPctg
            && lhs.CrtR == rhs.CrtR
            && lhs.CrtD == rhs.CrtD
            && lhs.buffDuration == rhs.buffDuration
            && lhs.buffVal == rhs.buffVal
            && lhs.buffPsblty == rhs.buffPsblty
            && lhs.autoDespawnTime == rhs.autoDespawnTime)
        {
            return true;
        }
        return false;
    }
    public static bool operator !=(FAtkParam lhs, FAtkParam rhs)
    {
        if (lhs.Damage != rhs.Damage
            || lhs.Heal != rhs.Heal
            || lhs.Force != rhs.Force
            || lhs.MDamage != rhs.MDamage
            || lhs.DmgHpPctg != rhs.DmgHpPctg
            || lhs.HealHpPctg != rhs.HealHpPctg
            || lhs.CrtR != rhs.CrtR
            || lhs.CrtD != rhs.CrtD
            || lhs.buffDuration != rhs.buffDuration
            || lhs.buffVal != rhs.buffVal
            || lhs.buffPsblty != rhs.buffPsblty
            || lhs.autoDespawnTime != rhs.autoDespawnTime)
        {
            return true;
        }
            
        return false;
    }
    /// <summary>
    /// Only Damage, MDamage, Heal and Force are products, e.g. Damage 20 times 1.5 gives 30; crit,
    /// buff and percentage fields are copied from inParam, and autoDespawnTime is not assigned, so
    /// it is 0.
    /// </summary>
    public FAtkParam Mul(FAtkParam inParam)
    {
        FAtkParam ret = new FAtkParam
        {
            Damage  = this.Damage * inParam.Damage,
            MDamage = this.MDamage * inParam.MDamage,
            Heal    = this.Heal * inParam.Heal,
            Force   = this.Force * inParam.Force,
            CrtR    = inParam.CrtR,
            CrtD    = inParam.CrtD,
            buffDuration = inParam.buffDuration,
            buffVal = inParam.buffVal,
            buffPsblty = inParam.buffPsblty,
            DmgHpPctg = inParam.DmgHpPctg,
            HealHpPctg = inParam.HealHpPctg
        };
        return ret;
    }
    /// <summary>
    /// Sums every field except autoDespawnTime, which keeps a's value; because a is a struct passed
    /// by value, neither operand is changed.
    /// </summary>
    public static FAtkParam operator +(FAtkParam a, FAtkParam b)
    {
        FAtkParam fAtkParam = a;
        fAtkParam.Damage += b.Damage;
        fAtkParam.MDamage += b.MDamage;
        fAtkParam.Heal += b.Heal;
        fAtkParam.Force += b.Force;
        fAtkParam.CrtR += b.CrtR;
        fAtkParam.CrtD += b.CrtD;
        fAtkParam.buffDuration += b.buffDuration;
        fAtkParam.buffVal += b.buffVal;
        fAtkParam.buffPsblty += b.buffPsblty;
        fAtkParam.DmgHpPctg += b.DmgHpPctg;
        fAtkParam.HealHpPctg += b.HealHpPctg;
        return fAtkParam;
    }
    #endregion
}
