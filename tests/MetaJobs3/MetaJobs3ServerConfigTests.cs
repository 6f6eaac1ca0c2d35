using System.Linq;
using Xunit;
using static MetaJobs3World;

// M6 achievements, M8 7-day check-in, M16 open a chest and M17 market buying through SdkManager, answered by the local
// server from the server config table (serverdatatable.bytes) as the panels ask it.
[Collection("Engine")]
public class MetaJobs3ServerConfigTests
{
    // M6: an achievement becomes claimable when its counter reaches the target, pays its reward once and then reads
    // as claimed; the quick claim takes every claimable one in one request.
    [Fact]
    public void M6_AchievementIsClaimedOnceAtItsTargetAndQuickClaimTakesTheRest()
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

    // M8: the day's refresh opens day 1; day 2 opens only after day 1 is claimed; a claim pays the day's diamonds once.
    [Fact]
    public void M8_CheckInDaysOpenInTurnAndEachIsClaimedOnce()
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

    // M16: opening a chest from the backpack uses it up and gives one of the rewards the chest lists.
    [Fact]
    public void M16_OpeningAChestUsesItAndGivesOneOfItsRewards()
    {
        Reset();
        Give(EPropId.misc_chest_s, 2);
        Run(new ItemOperateRequest("luckyRoll").MarketOpenChest(EPropId.misc_chest_s, 1));
        Assert.Equal(1, Count(EPropId.misc_chest_s));
        var (food, diamond) = (Count(EPropId.misc_birdfood), Count(EPropId.misc_diamond));
        Assert.True(food == 100 && diamond == 0 || food == 0 && diamond == 10, $"{food} bird food, {diamond} diamonds");
    }

    // M17: a market stock is bought with its price item (diamond chest, token shop); without enough of it the request
    // fails and the player keeps what they had.
    [Fact]
    public void M17_MarketStocksAreBoughtWithTheirPriceAndRefusedWithoutIt()
    {
        Reset();
        DebugCommands.AddDiamond(60);
        Run(new ItemOperateRequest("market").MarketBuy(EMarketId.diamond2chest_s_1, 1));
        Assert.Equal(10, Count(EPropId.misc_diamond));
        Assert.Equal(1, Count(EPropId.misc_chest_s));

        Assert.ThrowsAny<System.Exception>(() => Run(new ItemOperateRequest("market").MarketBuy(EMarketId.diamond2chest_s_1, 1)));
        Assert.Equal(10, Count(EPropId.misc_diamond));
        Assert.Equal(1, Count(EPropId.misc_chest_s));

        Give(EPropId.misc_token, 6);
        Run(new ItemOperateRequest("tokenShop").MarketBuy(EMarketId.token2diamond_1, 1));
        Assert.Equal(0, Count(EPropId.misc_token));
        Assert.Equal(70, Count(EPropId.misc_diamond));
    }
}
