/// <summary>
/// Satisfied each time hitCount reaches the next multiple of modNum: with 3, at 3, then at 6. The
/// threshold advances one step per true check.
/// </summary>
public class AIRequireHitCountModulo : AIRequirement
{
	protected int lastSatisfiedNum;

	public int modNum = 1;

	protected override bool IsSatisfied()
	{
		if (lastSatisfiedNum <= 0)
		{
			lastSatisfiedNum = modNum;
		}
		val = aiInfo != null && aiInfo.hitCount >= lastSatisfiedNum;
		if (val)
		{
			lastSatisfiedNum += modNum;
		}
		return base.IsSatisfied();
	}

	public override void HardReset()
	{
		lastSatisfiedNum = 0;
		base.HardReset();
	}
}
