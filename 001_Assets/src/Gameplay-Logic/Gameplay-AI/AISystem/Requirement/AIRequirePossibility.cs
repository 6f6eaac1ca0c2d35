using UnityEngine;
/// <summary>
/// 判断概率 PLZ DONT use random
/// </summary>
public class AIRequirePossibility : AIRequirement
{
    [Range(0f, 1f)]
    public float possibility;


    protected override bool IsSatisfied()
    {
        var res = PseudoRandomManager.GetPseudoResult(GetHashCode(), possibility);
        val = res;
        return base.IsSatisfied();
    }
}
