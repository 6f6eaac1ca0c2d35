/*
 * Satisfied while the owner's MineTower, fetched once and cached, still has a free mine position.
 */
using UnityEngine;

public class AIRequireAvailMinePos : AIRequirement
{
	protected MineTower mineTower;

	protected override bool IsSatisfied()
	{
		if (!mineTower)
		{
			mineTower = aiInfo.owner.GetComponent<MineTower>();
		}
		val = mineTower.availMinePos.Count > 0;
		return base.IsSatisfied();
	}
}
