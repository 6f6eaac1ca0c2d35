/// <summary>
/// Mirrors SkillManager's isDuringSkill flag as the requirement's value.
/// </summary>
public class AIRequireDuringSkill : AIRequirement
{
	protected override bool IsSatisfied()
	{
		val = SkillManager.Instance.isDuringSkill;
		return base.IsSatisfied();
	}
}
