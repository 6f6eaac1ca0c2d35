/// <summary>
/// Satisfied when the owner stands on a land that has no RuinOnLandDict entry; without aiInfo, val
/// is unchanged.
/// </summary>
public class AIRequireNoSearchRuinOnLand : AIRequirement
{
	protected override bool IsSatisfied()
	{
		if (aiInfo != null)
		{
			FLandInfo landByPos = LandManager.Instance.GetLandByPos(aiInfo.owner.transform.position);
			val = landByPos != null && !GameManager.Instance.SceneManager_TD.RuinOnLandDict.ContainsKey(landByPos);
		}
		return base.IsSatisfied();
	}
}
