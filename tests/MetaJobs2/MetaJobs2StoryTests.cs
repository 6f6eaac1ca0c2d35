using System.Reflection;
using UnityEngine;
using Xunit;

// M14 mission story: the encounter progress decides when the prologue counts as passed, and the mission panel is told
// once which mission was just passed and which comes next (also across a chapter boundary).
[Collection("Engine")]
public class MetaJobs2StoryTests
{
    [Fact]
    public void PassingThePrologueUnlocksItsRequirementAndShowsTheNextChapterOnce()
    {
        MetaJobs2Fixture.Managers();
        typeof(Managers.Base.ES3SingletonClass<MissionStoryManager>)
            .GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var stories = MissionStoryManager.instance;
        var prologuePassed = new RequireAdvanceProloguePassed();

        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(3, 0); // playing the prologue's last mission
        Assert.False(prologuePassed.IsSatisfied(null));
        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(4, 0);
        Assert.True(prologuePassed.IsSatisfied(null));

        var shown = stories.CheckShowPassed(EMissionType.encounter);
        Assert.Equal((0, 3), (shown.preModel.index, shown.preInfo.index));
        Assert.Equal((1, 4), (shown.curModel.index, shown.curInfo.index));
        shown.preInfo.showPassed = true; // the panel played the "passed" animation
        Assert.Null(stories.CheckShowPassed(EMissionType.encounter));

        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(6, 0); // two more passed inside chapter one
        shown = stories.CheckShowPassed(EMissionType.encounter);
        Assert.Equal((1, 5, 6), (shown.curModel.index, shown.preInfo.index, shown.curInfo.index));
        Assert.Same(shown.curModel, shown.preModel);
    }
}
