/// <summary>
/// Sums dmgResult for each new non-default hit and is true for one check when the total reaches
/// reachPoints, then restarts at 0. With 100, hits of 60 and 50 trigger it and the extra 10 is
/// dropped.
/// </summary>
public class AIRequireGetHitAccumulate : AIRequirement
{
	protected FHitInfo lastDmgInfo = default(FHitInfo);

	public float reachPoints;

	protected float currentDmg;

	protected override bool IsSatisfied()
	{
		val = false;
		if (aiInfo.damageInfo != default(FHitInfo) && aiInfo.damageInfo != lastDmgInfo)
		{
			lastDmgInfo = aiInfo.damageInfo;
			currentDmg += aiInfo.damageInfo.dmgResult;
			if (currentDmg >= reachPoints)
			{
				currentDmg = 0f;
				val = true;
			}
		}
		return base.IsSatisfied();
	}

	public override void HardReset()
	{
		lastDmgInfo = default(FHitInfo);
		currentDmg = 0f;
		base.HardReset();
	}
}
