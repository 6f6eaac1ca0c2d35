/*
 * Random chance that grows with the squared distance to the target.
 */
using UnityEngine;

public class AIrequirePossibilityByDist : AIRequirement
{
	public float maxDist = 10f;

	[HideInInspector]
	public float possibilityOffset;

	protected override bool IsSatisfied()
	{
		val = false;
		if (aiInfo != null && aiInfo.target != null)
		{
			float sqrDist = Vector3.SqrMagnitude(aiInfo.targetCenter - aiInfo.ownerCenter);
			// With maxDist 10 at distance 5, the chance is 25/100 plus possibilityOffset, so 25%
			// with no offset.
			val = Random.value < sqrDist / (maxDist * maxDist) + possibilityOffset;
		}
		return base.IsSatisfied();
	}
}
