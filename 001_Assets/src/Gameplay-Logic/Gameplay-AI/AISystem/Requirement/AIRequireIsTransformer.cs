/// <summary>
/// 判断自己是否是变形者
/// </summary>
public class AIRequireIsTransformer : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // Reads the owner's bTransformer flag directly.
        val = aiInfo.owner.bTransformer;
        return base.IsSatisfied();
    }
}
