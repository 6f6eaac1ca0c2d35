/// <summary>
/// 判断目标是否有指定Buff
/// </summary>
public class AIRequireTargetInBuff : AIRequirement
{
    public EBuffId buffId;

    protected override bool IsSatisfied()
    {
        // A missing or dead target clears the owner's target and fails.
        if (!aiInfo.target || !aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetTarget(null);
            val = false;
        }
        else if (aiInfo.target.GetComponent<BuffComponent>())
        {
            // When the target has no BuffComponent, val keeps its previous value.
            val = aiInfo.target.GetComponent<BuffComponent>().InBuff.Find(b => b.id == buffId) != null;
        }

        return base.IsSatisfied();
    }
}
