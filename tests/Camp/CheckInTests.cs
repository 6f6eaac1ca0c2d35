using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Past the prologue for good: this runs after every other booted-game collection.
[CollectionDefinition("Game 9 camp past the prologue")] public class GameCampPastPrologue : ICollectionFixture<Game> { }

/// <summary>A player past the prologue by play (ProgressTests.PastThePrologue) gets the check-in button;
/// the check-in panel pops up with the day to claim, which a tap claims; the prologue's second encounter is still chosen by taps.</summary>
[Collection("Game 9 camp past the prologue")]
public class CheckInTests
{
    readonly Game _game;
    public CheckInTests(Game game) => _game = game;

    [Fact]
    public void PastThePrologueADayIsCheckedInAndTheFirstEncounterStillChosen()
    {
        _game.ToCamp();
        ProgressTests.PastThePrologue(_game);
        var errors = _game.Errors.Count;
        Assert.True(_game.Until(() => _game.Find("UIDailyRewardBtn").activeInHierarchy, 300));
        if (!_game.Until(() => Object.FindObjectOfType<UIDailyRewardPanel>(), 120)) // it pops up with the day to claim
            Assert.True(_game.Press("UIDailyRewardBtn")); // (closed by an earlier test: its button opens it)
        Assert.True(_game.Until(() => Object.FindObjectOfType<UIDailyRewardPanel>(), 60));
        var configs = ServerDataTable.GetConfigs(nameof(DailyCheckIn));
        var (claimed, diamonds) = (configs.Count(c => c.IsClaimed()), SdkManager.Player.GetValue<EPropId>(EPropId.misc_diamond));
        var day = Object.FindObjectsOfType<DailyReward>().First(d => d.bgBtn.gameObject.activeInHierarchy);
        Assert.True(CampPanels.Press(day.bgBtn));
        _game.Step(60);
        Assert.Equal(claimed + 1, configs.Count(c => c.IsClaimed()));
        Assert.Equal(diamonds + 10 * (claimed + 1), SdkManager.Player.GetValue<EPropId>(EPropId.misc_diamond));
        Assert.True(CampPanels.Press(Object.FindObjectOfType<UIDailyRewardPanel>().topBackBtn));
        _game.Step(30);

        _game.ToBattle(); // the hub opens on chapter one: the story list pages back to the prologue (encounter 2)
        Assert.Equal(1, AdvanceManager.Instance.selectedEncounterAdvance.Value);
        _game.ToCamp();
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
