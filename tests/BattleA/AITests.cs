using System.Collections.Generic;
using UnityEngine;
using Xunit;

// B10: an AI unit thinks each fixed frame, picks the first row whose requirements all hold and runs its actions.
[Collection("Engine")]
public class BattleAAITests
{
    [Fact]
    public void UnitRunsTheFirstRowWhoseRequirementsHold()
    {
        BattleFixture.Managers();
        var idle = new AIActionIdle();
        var search = new AIActionSearchTarget();
        var ai = BattleFixture.Unit("unit", Vector3.zero,
            BattleFixture.Row(new AIRequirement[] { new AIRequirePassTime { IntervalRange = new Vector2(0.5f, 0.5f) } }, search),
            BattleFixture.Row(new AIRequirement[] { new AIRequireOnce() }, idle));
        var begun = new List<AIAction>();
        ai.OnSetNewAction += a => begun.Add(a);
        Engine.Step(5);
        Assert.Equal(new AIAction[] { idle }, begun);
        Engine.Step(40);
        Assert.Contains(search, begun);
        Assert.Empty(BattleFixture.Errors);
    }
}
