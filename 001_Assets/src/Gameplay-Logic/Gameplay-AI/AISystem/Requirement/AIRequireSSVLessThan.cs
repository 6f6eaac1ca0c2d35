/// <summary>
/// 判断自己的信徒数量是否小于一个数
/// </summary>
public class AIRequireSSVLessThan : AIRequirement
{
    public int amount = 1;

    protected override bool IsSatisfied()
    {
        if (aiInfo.ownerMaster)
        {
            // With amount 1 this passes only when the master has no sservants; without
            // ownerMaster, val is left unchanged.
            val = aiInfo.ownerMaster.sservants.Count < amount;
        }

        return base.IsSatisfied();
    }
}
