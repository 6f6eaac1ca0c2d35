/*
 * Satisfied when the owner's SpriteRenderer currently shows the configured sprite.
 */
using UnityEngine;

public class AIRequireIsCertainSprite : AIRequirement
{
	public Sprite sprite;

	protected override bool IsSatisfied()
	{
		val = aiInfo.owner.GetComponent<SpriteRenderer>().sprite == sprite;
		return base.IsSatisfied();
	}
}
