/*
 * Passes on the first evaluation only, and fails every later one until HardReset clears isDone.
 */
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// 一次性需求（一般情况下对应Loop类型的AIAction）
/// </summary>
public class AIRequireOnce : AIRequirement
{
    private bool isDone;

    protected override bool IsSatisfied()
    {
        val = !isDone;
        // isDone is set on the first call itself, so a second call in the same frame already
        // fails.
        isDone = true;
        return base.IsSatisfied();
    }

    public override void HardReset()
    {
        base.HardReset();
        isDone = false;
    }
}
