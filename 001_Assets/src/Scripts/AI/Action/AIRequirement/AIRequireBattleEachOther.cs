/*
 * Satisfied when the live target's entry in SenderReciverDict lists the owner's HP component;
 * ContainsKey is checked before indexing, so a target with no entry gives false.
 */
using UnityEngine;

public class AIRequireBattleEachOther : AIRequirement
{
	protected override bool IsSatisfied()
	{
		if ((bool)aiInfo.target && aiInfo.target.IsAlive() && GameManager.Instance.SceneManager_TD.SenderReciverDict.ContainsKey(aiInfo.target) && GameManager.Instance.SceneManager_TD.SenderReciverDict[aiInfo.target].Contains(aiInfo.owner.hpComp))
		{
			val = true;
		}
		else
		{
			val = false;
		}
		return base.IsSatisfied();
	}
}
