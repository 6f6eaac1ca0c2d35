/*
 * Satisfied when the owner has a Gull component with a positive actualSteal.
 */
using UnityEngine;

public class AIRequireGullStealCoin : AIRequirement
{
	protected override bool IsSatisfied()
	{
		val = (bool)aiInfo.owner.GetComponent<Gull>() && aiInfo.owner.GetComponent<Gull>().actualSteal > 0;
		return base.IsSatisfied();
	}
}
