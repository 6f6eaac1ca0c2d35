/*
 * Satisfied when the owner's GameObject is on layer 10.
 */
using UnityEngine;

public class AIRequireInvisible : AIRequirement
{
	protected override bool IsSatisfied()
	{
		val = aiInfo.owner.gameObject.layer == 10;
		return base.IsSatisfied();
	}
}
