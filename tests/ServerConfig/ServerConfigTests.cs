using System.Linq;
using Xunit;
using static ServerConfigWorld;

// Achievements and the 7-day check-in through SdkManager, answered by the local server from the server config table
// (serverdatatable.bytes) as the panels ask it (a chest bought and opened in the market: tests/Camp/MarketTests).
[Collection("Engine")]
public class ServerConfigTests
{
    // An achievement becomes claimable when its counter reaches the target, pays its reward once and then reads
    // as claimed; the quick claim takes every claimable one in one request.
    [Fact]
    public void AchievementIsClaimedOnceAtItsTargetAndQuickClaimTakesTheRest()
    {
        Reset();
        var boss = ServerDataTable.GetConfigs("Achievement").Single(t => t.trigger.e.Equals(EAchievement.DefeatBossTimes));
        AchieveManager.defeatBossTimes.Value = 2;
        Assert.False(boss.IsClaimable());
        AchieveManager.defeatBossTimes.Value = 3;
        Assert.True(boss.IsClaimable());

        Run(new ItemOperateRequest("achievement").AchievementClaim(EAchievement.DefeatBossTimes));
        Assert.Equal(30, Count(EPropId.misc_diamond));
        Assert.True(boss.IsClaimed());
        Run(new ItemOperateRequest("achievement").AchievementClaim(EAchievement.DefeatBossTimes));
        Assert.Equal(30, Count(EPropId.misc_diamond));   // claimed already: nothing more

        AchieveManager.lowHeartPassed.Value = 1;
        Run(new ItemOperateRequest("achievement").AchievementQuickClaim(EAchievement.LowHeartPassed, EAchievement.DefeatBossTimes));
        Assert.Equal(50, Count(EPropId.misc_diamond));
        Assert.True(ServerDataTable.GetConfigs("Achievement").All(t => t.IsClaimed()));
    }

    // The day's refresh opens day 1; day 2 opens only after day 1 is claimed; a claim pays the day's diamonds once.
    [Fact]
    public void CheckInDaysOpenInTurnAndEachIsClaimedOnce()
    {
        Reset();
        var days = ServerDataTable.GetConfigs(nameof(DailyCheckIn));
        Assert.Equal(7, days.Count);
        Assert.False(days[0].IsClaimable());
        Run(new ItemOperateRequest("dailyCheckIn").TimeRefresh(EDailyCheckIn.Day1));
        Run(new ItemOperateRequest("dailyCheckIn").TimeRefresh(EDailyCheckIn.Day2));
        Assert.True(days[0].IsClaimable());
        Assert.False(days[1].IsClaimable());

        Run(new ItemOperateRequest("dailyCheckIn").DailyCheckInComplete(EDailyCheckIn.Day1));
        Assert.Equal(10, Count(EPropId.misc_diamond));
        Assert.True(days[0].IsClaimed());
        Run(new ItemOperateRequest("dailyCheckIn").DailyCheckInComplete(EDailyCheckIn.Day1));
        Assert.Equal(10, Count(EPropId.misc_diamond));

        Run(new ItemOperateRequest("dailyCheckIn").TimeRefresh(EDailyCheckIn.Day2));
        Assert.True(days[1].IsClaimable());
        Run(new ItemOperateRequest("dailyCheckIn").DailyCheckInComplete(EDailyCheckIn.Day2));
        Assert.Equal(30, Count(EPropId.misc_diamond));
    }
}
