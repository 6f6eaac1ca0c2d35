/// <summary>
/// 判断AI是否有出错路径
/// </summary>
public class AIRequireErrorPath : AIRequirement
{
    /// <summary>
    /// True when a path exists and it either reports an error or has its area constraint enabled;
    /// with no path the result is false.
    /// </summary>
    protected override bool IsSatisfied()
    {
        val = aiInfo.path != null && (aiInfo.path.error || aiInfo.path.nnConstraint.constrainArea);
        return base.IsSatisfied();
    }
}
