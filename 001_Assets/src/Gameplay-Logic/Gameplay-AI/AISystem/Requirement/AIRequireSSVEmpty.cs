/// <summary>
/// 判断自己的信徒数量是否清零
/// </summary>
public class AIRequireSSVEmpty : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // Mirrors bAllSSvEmpty when ownerMaster exists; without it, val keeps its previous value.
        if (aiInfo.ownerMaster)
        {
            val = aiInfo.ownerMaster.bAllSSvEmpty;
        }

        return base.IsSatisfied();
    }
}
