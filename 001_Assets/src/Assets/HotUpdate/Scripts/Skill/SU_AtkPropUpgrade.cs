/*
 * Upgrade that switches one place-skill effect on or off and adds an attack parameter offset to
 * it; the per-step value it reports is Damage plus MDamage, followed by Heal.
 */
using UnityEngine;

/// <summary>
/// upgrade a single skill buff of a skill
/// </summary>
public class AtkPropUpgrade : SkillUpgradeOption
{
    [Tooltip("target buff's index in skill effects")]
    public int tgtEffectIndex;

    public bool deactivate;

    public FAtkParam atkParamOffset;

    public override void Upgrade()
    {
        (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].active = !deactivate;
        (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].atkParam += atkParamOffset;

        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { atkParamOffset.Damage + atkParamOffset.MDamage, atkParamOffset.Heal };
    }
}
