/*
 * Edge-detects the owner's SurroundUnitDieCounter: true for one check each time its deadCount
 * differs from the last seen value, false otherwise.
 */
using UnityEngine;

public class AIRequireSurroundUnitDie : AIRequirement
{
	protected int deadCount;

	protected SurroundUnitDieCounter ownerUnitDieDetector;

	protected override bool IsSatisfied()
	{
		val = false;
		if (!ownerUnitDieDetector)
		{
			ownerUnitDieDetector = aiInfo.owner.GetComponent<SurroundUnitDieCounter>();
		}
		if ((bool)ownerUnitDieDetector && deadCount != ownerUnitDieDetector.deadCount)
		{
			deadCount = ownerUnitDieDetector.deadCount;
			val = true;
		}
		return base.IsSatisfied();
	}

	public override void HardReset()
	{
		// After this, any nonzero deadCount triggers once.
		deadCount = 0;
		base.HardReset();
	}
}
