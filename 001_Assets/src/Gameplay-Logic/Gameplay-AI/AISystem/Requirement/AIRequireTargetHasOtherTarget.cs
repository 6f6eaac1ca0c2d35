/// <summary>
/// 判断AI的目标是否已经有了其他目标
/// </summary>
public class AIRequireTargetHasOtherTarget : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // True only when the target has an AI whose own target exists and whose ai is not this
        // owner; any missing link in that chain gives false.
        if (aiInfo != null && aiInfo.target && aiInfo.target.ai && aiInfo.target.ai.aiInfo != null &&
            aiInfo.target.ai.aiInfo.target && aiInfo.target.ai.aiInfo.target.ai != aiInfo.owner)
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
