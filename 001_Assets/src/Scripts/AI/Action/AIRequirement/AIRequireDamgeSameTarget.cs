/*
 * Counts consecutive hits on the same live target and is satisfied on every modNum-th one,
 * re-evaluating only when aiInfo.hitCount changes.
 */
using UnityEngine;

public class AIRequireDamgeSameTarget : AIRequirement
{
	protected HPComponent lastTarget;

	protected int damageCount;

	public int modNum = 1;

	protected int lastHitCount;

	protected override bool IsSatisfied()
	{
		if (aiInfo != null && aiInfo.hitCount != lastHitCount)
		{
			if ((bool)aiInfo.target && aiInfo.target.IsAlive())
			{
				if (lastTarget == aiInfo.target)
				{
					damageCount++;
				}
				else
				{
					damageCount = 1;
				}
				lastTarget = aiInfo.target;
			}
			else
			{
				lastTarget = null;
				damageCount = 0;
			}
			// With modNum 3, the third consecutive hit on one target gives true, and a new target
			// restarts the count at 1. Between hits val keeps its last result.
			val = damageCount > 0 && damageCount % modNum == 0;
			lastHitCount = aiInfo.hitCount;
		}
		return base.IsSatisfied();
	}

	public override void Reset()
	{
		val = false;
		base.Reset();
	}

	public override void HardReset()
	{
		damageCount = 0;
		lastTarget = null;
		lastHitCount = 0;
		base.HardReset();
	}
}
