/*
 * Satisfied when the owner's position lies inside its own search bound.
 */
using UnityEngine;

public class AIRequireSvInRange : AIRequirement
{
	protected override bool IsSatisfied()
	{
		val = aiInfo.owner.GetSearchBound().Contains(aiInfo.owner.transform.position);
		return base.IsSatisfied();
	}
}
