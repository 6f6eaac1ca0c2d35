/*
 * Satisfied when the land under the owner has a RuinOnLandDict entry whose value is a live Unity
 * object; without aiInfo, val is unchanged.
 */
using UnityEngine;

public class AIRequireRuinOnLand : AIRequirement
{
	protected override bool IsSatisfied()
	{
		if (aiInfo != null)
		{
			FLandInfo landByPos = LandManager.Instance.GetLandByPos(aiInfo.owner.transform.position);
			val = landByPos != null && GameManager.Instance.SceneManager_TD.RuinOnLandDict.ContainsKey(landByPos) && (bool)GameManager.Instance.SceneManager_TD.RuinOnLandDict[landByPos];
		}
		return base.IsSatisfied();
	}
}
