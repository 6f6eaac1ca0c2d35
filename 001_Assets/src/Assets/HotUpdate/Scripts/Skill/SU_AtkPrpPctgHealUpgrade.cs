/*
 * Upgrade that activates one place-skill effect and raises its heal percentage by pctgOffset.
 * Current and upgraded values are reported ×100, so HealHpPctg 0.1 with an offset of 0.05 reads 10
 * → 15.
 */
using UnityEngine;

public class AtkPrpPctgHealUpgrade : SkillUpgradeOption
{
    [Tooltip("target buff's index in skill effects")]
    public int tgtEffectIndex;

    public float pctgOffset;

    public override void Upgrade()
    {
        var effect = (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex];

        effect.active = true;
        effect.atkParam.HealHpPctg += pctgOffset;

        base.Upgrade();
    }

    protected override float GetCurrentValue()
    {
        return (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].atkParam.HealHpPctg * 100f;
    }

    protected override float GetUpgradedValue()
    {
        return ((targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].atkParam.HealHpPctg + pctgOffset) * 100f;
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { pctgOffset };
    }
}
