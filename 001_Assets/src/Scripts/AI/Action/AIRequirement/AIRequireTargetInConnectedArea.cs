/*
 * True unless the owner ignores disconnected areas and its target's grid-snapped position is
 * missing from connectedPosInRange.
 */
using UnityEngine;

public class AIRequireTargetInConnectedArea : AIRequirement
{
	protected override bool IsSatisfied()
	{
		val = true;
		if (aiInfo.owner.bIgnoreTargetInDisconnectArea && aiInfo.target != null)
		{
			Vector2 targetGridPos = LandManager.Instance.SnapToGridPos(aiInfo.target.transform.position);
			if (!aiInfo.owner.connectedPosInRange.Contains(targetGridPos))
			{
				val = false;
			}
		}
		return base.IsSatisfied();
	}
}
