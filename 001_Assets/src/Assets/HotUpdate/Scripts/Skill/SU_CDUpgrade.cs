/*
 * Upgrade that changes the target skill's cooldown through its coolDown object: a base offset from
 * the curve at the count before this step, then a scale and an offset. The once-value is the size
 * of the change rounded to one decimal, so 12 → 10.47 gives 1.5.
 */
using UnityEngine;

public class CDUpgrade : SkillUpgradeOption
{
    public float cdMultiplier = 1f;
    public float cdOffset;
    public AnimationCurve cdOffsetCurve;

    public override void Upgrade()
    {
        if (cdOffsetCurve != null)
        {
            targetSkill.coolDown.SetBaseOffset(cdOffsetCurve.Evaluate(currentCount));
        }
        targetSkill.coolDown.SetScale(cdMultiplier);
        targetSkill.coolDown.SetOffset(cdOffset);

        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { Mathf.Round(Mathf.Abs(GetUpgradedValue() - GetCurrentValue()) * 10) / 10 };
    }

    protected override float GetCurrentValue()
    {
        return (float)targetSkill.coolDown;
    }

    protected override float GetUpgradedValue()
    {
        float oldOffset = cdOffsetCurve == null ? 0 : cdOffsetCurve.Evaluate(currentCount);
        return targetSkill.coolDown.CalculateResult(oldOffset, cdMultiplier, 0f, cdOffset);
    }
}
