using Xunit;

/// <summary>The camp's HUD windows hold the check-in and backpack buttons, shown once the prologue is passed.</summary>
[Collection("Game 2 camp")]
public class CampHudTests
{
    readonly Game _game;
    public CampHudTests(Game game) => _game = game;

    [Fact]
    public void CheckInAndBackpackWaitForThePrologueAndTheCheckInHoldsSevenDays()
    {
        _game.ToCamp();
        Assert.False(MissionStoryManager.IsProloguePassed()); // this player has cleared the first encounter only
        Assert.False(_game.Find("UIDailyRewardBtn").activeInHierarchy);
        Assert.False(_game.Find("UIBackpackBtn").activeInHierarchy);
        Assert.Equal(7, DailyManager.instance.dailyRewards.Count);
        Assert.Equal(7, ServerDataTable.GetConfigs("DailyCheckIn").Count); // the days the panel lists
    }
}
