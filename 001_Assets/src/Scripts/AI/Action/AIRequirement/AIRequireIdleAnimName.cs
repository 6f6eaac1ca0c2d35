/// <summary>
/// Satisfied when the owner's IdleAnimName equals animName; false without aiInfo.
/// </summary>
public class AIRequireIdleAnimName : AIRequirement
{
	public string animName;

	protected override bool IsSatisfied()
	{
		val = false;
		if (aiInfo != null)
		{
			val = aiInfo.owner.IdleAnimName == animName;
		}
		return base.IsSatisfied();
	}
}
