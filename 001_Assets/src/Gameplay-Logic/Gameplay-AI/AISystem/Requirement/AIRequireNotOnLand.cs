/// <summary>
/// 判断AI是否不在陆地上
/// </summary>
public class AIRequireNotOnLand : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // Objects on layer 12 test the transform's center, and all others test the transform
        // position; the result is true when that point is not a walkable position.
        if (aiInfo.owner.gameObject.layer == 12) //自机更准确的位置判定
        {
            val = !LandManager.Instance.IsAvailWalkPos(aiInfo.owner.transform.GetCenter());
        }
        else
        {
            val = !LandManager.Instance.IsAvailWalkPos(aiInfo.owner.transform.position);
        }
        return base.IsSatisfied();
    }
}
