/*
 * True for one check whenever the number of units in the owner's SurroundUnitHasBuffCounter set
 * changes, so a drop triggers as well as a rise.
 */
using UnityEngine;

public class AIRequireSurroundUnitHasBuff : AIRequirement
{
	protected int hasBuffUnitCount;

	protected SurroundUnitHasBuffCounter ownerUnitHasBuffDetector;

	protected override bool IsSatisfied()
	{
		val = false;
		if (!ownerUnitHasBuffDetector)
		{
			ownerUnitHasBuffDetector = aiInfo.owner.GetComponent<SurroundUnitHasBuffCounter>();
		}
		if ((bool)ownerUnitHasBuffDetector && hasBuffUnitCount != ownerUnitHasBuffDetector.containsBuffUnitSet.Count)
		{
			hasBuffUnitCount = ownerUnitHasBuffDetector.containsBuffUnitSet.Count;
			val = true;
		}
		return base.IsSatisfied();
	}

	public override void HardReset()
	{
		// After this, any nonempty set triggers once.
		hasBuffUnitCount = 0;
		base.HardReset();
	}
}
