/// <summary>
/// Upgrade that sets the target skill's duration to duration × multiplier + offset on each step and
/// previews the same formula; for example, 10 s with 1.2 and 1 becomes 13 s.
/// </summary>
public class DurationUpgrade : SkillUpgradeOption
{
    public float durationMultiplier = 1f;
    public float durationOffset;
    public override void Upgrade()
    {
        targetSkill.duration = targetSkill.duration * durationMultiplier + durationOffset;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { durationOffset, durationMultiplier };
    }

    protected override float GetCurrentValue()
    {
        return targetSkill.duration;
    }

    protected override float GetUpgradedValue()
    {
        return targetSkill.duration * durationMultiplier + durationOffset;
    }
}
