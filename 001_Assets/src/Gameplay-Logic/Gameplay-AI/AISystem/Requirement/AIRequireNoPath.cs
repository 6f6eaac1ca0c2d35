/// <summary>
/// 判断AI是否有无路径
/// </summary>
public class AIRequireNoPath : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // True only while aiInfo holds no path object.
        val = aiInfo.path == null;
        return base.IsSatisfied();
    }
}
