/*
 * Passes for the first maxTimes evaluations and fails every later one until HardReset clears the
 * counter.
 */
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// 有限重复性需求（一般情况下对应Loop类型的AIAction）
/// </summary>
public class AIRequireCertainTimes : AIRequirement
{
    public int maxTimes;
    private int times = 0;

    protected override bool IsSatisfied()
    {
        val = times < maxTimes;
        // The counter advances on every call, including failing ones, so with maxTimes 3 calls one
        // to three give true and the fourth gives false.
        times++;
        return base.IsSatisfied();
    }

    public override void HardReset()
    {
        base.HardReset();
        times = 0;
    }
}
