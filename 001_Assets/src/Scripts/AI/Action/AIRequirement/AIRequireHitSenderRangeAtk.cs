/*
 * Narrows the base hit check to a live sender on one of the owner's hit layers whose attack
 * property has a positive MoveForce.
 */
using UnityEngine;

public class AIRequireHitSenderRangeAtk : AIRequireGetHit
{
	protected override bool IsSatisfied()
	{
		if (base.IsSatisfied() && (bool)aiInfo.damageInfo.sender && (bool)aiInfo.damageInfo.sender.GetComponent<HPComponent>() && aiInfo.damageInfo.sender.GetComponent<HPComponent>().IsAlive() && aiInfo.owner.HitLayers.Contains(aiInfo.damageInfo.sender.gameObject.layer) && (bool)aiInfo.damageInfo.atkProp && aiInfo.damageInfo.atkProp.MoveForce > 0f)
		{
			val = true;
		}
		else
		{
			val = false;
		}
		// bOpposite inverts the result here.
		if (!bOpposite)
		{
			return val;
		}
		return !val;
	}
}
