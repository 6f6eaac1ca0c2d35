using UnityEngine;

public class AIRequireTargetInConnectedArea : AIRequirement
{
	protected override bool IsSatisfied()
	{
		val = true;
		if (aiInfo.owner.bIgnoreTargetInDisconnectArea && aiInfo.target != null)
		{
			Vector2 other = LandManager.Instance.SnapToGridPos(aiInfo.target.transform.position);
			if (!aiInfo.owner.connectedPosInRange.Contains(other))
			{
				val = false;
			}
		}
		return base.IsSatisfied();
	}
}
