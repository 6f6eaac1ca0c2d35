/// <summary>
/// 判断自己是否有指定Buff
/// </summary>
public class AIRequireHasBuff : AIRequirement
{
    public EBuffId buffId;

    protected override bool IsSatisfied()
    {
        // When the owner has no BuffComponent, val keeps the value from the previous evaluation.
        if (aiInfo.owner.GetComponent<BuffComponent>())
        {
            // Passes when any active buff has an id equal to buffId.
            val = aiInfo.owner.GetComponent<BuffComponent>().InBuff.Find(b => b.id == buffId) != null;
        }

        return base.IsSatisfied();
    }
}
