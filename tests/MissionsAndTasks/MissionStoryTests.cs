using UnityEngine;
using Xunit;

// Mission story: the prologue counts as passed once the encounter after its last mission opens; the mission
// panel jumps to the newest open mission and shows the "passed" animation from the last cleared one only once.
[Collection("Engine")]
public class MissionStoryTests
{
    [Fact]
    public void StoryProgressFollowsTheFurthestEncounterAndShowsEachPassOnce()
    {
        MissionsAndTasksWorld.Reset();
        SaveEx.Save(nameof(MissionStoryManager), (MissionStoryManager)null);   // a new player: the stories from code
        MissionStoryManager.instance = null;
        var advance = MissionsAndTasksWorld.Make<AdvanceManager>();
        for (var i = 0; i < 40; i++) advance.encounterAdvanceSceneManagerDict[i] = new();
        var stories = MissionStoryManager.instance;

        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(3, 0);
        Assert.False(MissionStoryManager.IsProloguePassed());  // the prologue's last mission (3) is the open one
        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(4, 0);
        Assert.True(MissionStoryManager.IsProloguePassed());

        MissionStoryModel story = null;
        MissionInfo mission = null;
        stories.LastPass(EMissionType.encounter, ref story, ref mission);
        Assert.Equal(4, mission.index);
        Assert.Equal(1, story.index);                         // the first chapter

        var shown = stories.CheckShowPassed(EMissionType.encounter);
        Assert.Equal(3, shown.preInfo.index);
        Assert.Equal(0, shown.preModel.index);
        Assert.Equal(4, shown.curInfo.index);
        shown.preInfo.showPassed = true;                      // the panel played it
        Assert.Null(stories.CheckShowPassed(EMissionType.encounter));
        MissionsAndTasksWorld.Reset(); // a new player again (the booted game reads the local save)
    }
}
