/*
 * Upgrade that widens a place skill's range by rangeOffset per step. It keeps scalePortion as the
 * ratio of the current range width to the width before any upgrade, and that ratio is used as the
 * attack props' visual scale. Downgrade reverses one step the same way.
 */
using UnityEngine;

public class RangeUpgrade : SkillUpgradeOption
{
    public Vector2 rangeOffset;

    public override void InitUpgrade(PlayerSkill tgtSkill)
    {
        // After base init, scalePortion is rebuilt from the count already applied: range width 3,
        // offset 0.5 and count 2 give 3 / (3 − 1) = 1.5.
        base.InitUpgrade(tgtSkill);

        (targetSkill as PlayerSkillPlaceSkill).scalePortion = (targetSkill as PlayerSkillPlaceSkill).range.x / ((targetSkill as PlayerSkillPlaceSkill).range.x - currentCount * rangeOffset.x);
    }

    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillPlaceSkill)
        {
            PlayerSkillPlaceSkill skillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;

            // Recovers the width before any upgrade by dividing out the stored ratio, so width 3
            // with ratio 1.5 gives 2; a ratio of 0 or less is treated as 1.
            float oldRangeX = skillPlaceSkill.scalePortion > 0f ? skillPlaceSkill.range.x / skillPlaceSkill.scalePortion : skillPlaceSkill.range.x;

            //modify scalePortion to enlarge airstrike skill circle range instead of modify circle visual directly
            skillPlaceSkill.range += rangeOffset;
            skillPlaceSkill.scalePortion = skillPlaceSkill.range.x / oldRangeX;
        }

        base.Upgrade();
    }

    public override void Downgrade()
    {
        if (targetSkill is PlayerSkillPlaceSkill)
        {
            PlayerSkillPlaceSkill skillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;

            float oldRangeX = skillPlaceSkill.scalePortion > 0f ? skillPlaceSkill.range.x / skillPlaceSkill.scalePortion : skillPlaceSkill.range.x;

            //modify scalePortion to enlarge airstrike skill circle range instead of modify circle visual directly
            (targetSkill as PlayerSkillPlaceSkill).range -= rangeOffset;
            skillPlaceSkill.scalePortion = skillPlaceSkill.range.x / oldRangeX;
        }

        base.Downgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { rangeOffset.x, rangeOffset.y };
    }

    protected override float GetCurrentValue()
    {
        // 2 is the value reported when the target is not a place skill.
        float result = 2f;
        if (targetSkill is PlayerSkillPlaceSkill)
        {
            result = (targetSkill as PlayerSkillPlaceSkill).range.x;
        }

        return result;
    }

    protected override float GetUpgradedValue()
    {
        float result = 2f;
        if (targetSkill is PlayerSkillPlaceSkill)
        {
            result = ((targetSkill as PlayerSkillPlaceSkill).range + rangeOffset).x;
        }

        return result;
    }
}
