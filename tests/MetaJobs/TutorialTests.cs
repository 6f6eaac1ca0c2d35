using System.Collections.Generic;
using UnityEngine;
using Xunit;

// M9 tutorial events: an interact event polls its trigger conditions once it may detect, fires its progression when
// they hold, and a fire-count limit keeps a one-time tutorial from coming back; nothing runs with tutorials off.
[Collection("Engine")]
public class MetaJobsTutorialTests
{
    [Fact]
    public void M9_EventFiresWhenItsConditionIsMetOnlyOnceAndNotWithTutorialsOff()
    {
        MetaJobsWorld.Reset();
        var game = MetaJobsWorld.Game();
        game.enableTuto.Value = true;
        InteractEvent.stopInteractEvent = false;
        AdvanceManager.maxEncounterAdvanceLv.Value = Vector2Int.zero;
        var tuto = new InteractEvent
        {
            id = "firstClear",
            eventInfo = new InteractEventInfo(),
            BeginDetectingRequirements = new RequirementNode<InteractEventInfo>[] { new RequireMaxEventFireTimes { maxFireTimes = 0 } },
            triggerEventRequirements = new RequirementNode<InteractEventInfo>[] { new RequireAdvanceLvGreaterThan { minLv = 1 } },
        };
        var log = new List<string>();
        tuto.OnEventBegin += id => log.Add("begin " + id);
        tuto.OnEventEnd += id => log.Add("end " + id);

        tuto.TryBeginDetecting();
        Engine.Step(30);
        Assert.Empty(log);                                    // condition not met yet: still polling
        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(1, 0);
        Engine.Step(30);
        Assert.Equal(new[] { "begin firstClear", "end firstClear" }, log);
        Assert.Equal(1, tuto.eventInfo.eventFireTimes);

        tuto.TryBeginDetecting();                             // a one-time event does not detect again
        Engine.Step(30);
        Assert.Equal(2, log.Count);

        var other = new InteractEvent
        {
            id = "other", eventInfo = new InteractEventInfo(),
            BeginDetectingRequirements = new RequirementNode<InteractEventInfo>[0],
            triggerEventRequirements = new RequirementNode<InteractEventInfo>[0],
        };
        other.OnEventBegin += id => log.Add(id);
        game.enableTuto.Value = false;                        // settings: tutorials off
        other.TryBeginDetecting();
        Engine.Step(30);
        Assert.Equal(2, log.Count);
        game.enableTuto.Value = true;
    }
}
