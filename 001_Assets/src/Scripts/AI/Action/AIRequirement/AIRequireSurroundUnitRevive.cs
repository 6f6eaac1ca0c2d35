/*
 * True for one check whenever the owner's SurroundUnitReviveCounter reports a reviveCount
 * different from the last one seen, which it then remembers.
 */
using UnityEngine;

public class AIRequireSurroundUnitRevive : AIRequirement
{
	protected int reviveCount;

	protected SurroundUnitReviveCounter ownerUnitReviveDetector;

	protected override bool IsSatisfied()
	{
		val = false;
		if (!ownerUnitReviveDetector)
		{
			ownerUnitReviveDetector = aiInfo.owner.GetComponent<SurroundUnitReviveCounter>();
		}
		if ((bool)ownerUnitReviveDetector && reviveCount != ownerUnitReviveDetector.reviveCount)
		{
			reviveCount = ownerUnitReviveDetector.reviveCount;
			val = true;
		}
		return base.IsSatisfied();
	}

	public override void HardReset()
	{
		// After this, any nonzero reviveCount triggers once.
		reviveCount = 0;
		base.HardReset();
	}
}
