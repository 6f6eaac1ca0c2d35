/*
 * Finds an ally on the owner's heal layers that is listed as a receiver in SenderReciverDict and
 * is within attack range. It caches that ally until it dies.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIRequireSurroundAlliesInBattle : AIRequirement
{
	protected HPComponent tgt;

	public override void Reset()
	{
		if (aiInfo != null)
		{
			// Reset hands the cached ally to aiInfo.target and then clears the cache.
			aiInfo.target = tgt;
		}
		tgt = null;
	}

	protected override bool IsSatisfied()
	{
		val = false;
		if ((bool)tgt && tgt.IsAlive())
		{
			val = true;
			return base.IsSatisfied();
		}
		foreach (KeyValuePair<HPComponent, List<HPComponent>> senderReciver in GameManager.Instance.SceneManager_TD.SenderReciverDict)
		{
			foreach (HPComponent item in senderReciver.Value)
			{
				// Skips the owner itself and any unit off the heal layers.
				if (!aiInfo.owner.hpComp || item == aiInfo.owner.hpComp || !aiInfo.owner.HealLayers.Contains(item.gameObject.layer))
				{
					continue;
				}
				if (aiInfo.owner.InsideAtkRange(item.transform.position))
				{
					tgt = item;
					val = true;
					return base.IsSatisfied();
				}
			}
		}
		return base.IsSatisfied();
	}
}
