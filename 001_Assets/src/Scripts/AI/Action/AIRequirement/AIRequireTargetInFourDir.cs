/*
 * Tests the target's collider against a cross centred on the owner's attack bound.
 */
using UnityEngine;

public class AIRequireTargetInFourDir : AIRequirement
{
	protected override bool IsSatisfied()
	{
		if ((bool)aiInfo.target)
		{
			// First the vertical bar, 0.5 wide and AtkRange.y tall, then the horizontal bar,
			// AtkRange.x wide and 0.5 tall.
			val = aiInfo.target.GetComponent<Collider2D>().bounds.Intersects(new Bounds(aiInfo.owner.GetAtkBound().center, new Vector2(0.5f, aiInfo.owner.AtkRange.y)));
			if (!val)
			{
				val = aiInfo.target.GetComponent<Collider2D>().bounds.Intersects(new Bounds(aiInfo.owner.GetAtkBound().center, new Vector2(aiInfo.owner.AtkRange.x, 0.5f)));
			}
		}
		else
		{
			val = false;
		}
		return base.IsSatisfied();
	}
}
