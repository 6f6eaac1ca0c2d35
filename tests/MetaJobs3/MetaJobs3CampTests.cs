using Xunit;
using static MetaJobs3World;

// M7 challenge wave rewards and M33 camp upgrades (research, train camp) through SdkManager, answered by the local
// server from the server config table as the battle scene and the camp panels ask it.
[Collection("Engine")]
public class MetaJobs3CampTests
{
    // M7: a challenge run's cleared waves are sent as the scene's game-over sends them; each wave pays its reward.
    [Fact]
    public void M7_ChallengeGameOverPaysTheRewardOfEachClearedWave()
    {
        Reset();
        var request = new ItemOperateRequest("towerDefense_challenge");
        for (var wave = 1; wave <= 2; wave++) request.ChallengeReward((EAdvanceEndGameWave)(wave + 10 * 1), 1);
        Run(SdkManager.AdvanceGamePlay(request));
        Assert.Equal(20 + 40, Count(EPropId.misc_birdfood));
    }

    // M33: a research level and a train-camp level each cost their price and raise the item's level by one;
    // without the price the upgrade is refused and the level stays.
    [Fact]
    public void M33_ResearchAndTrainUpgradesPayTheirPriceAndRaiseTheLevel()
    {
        Reset();
        Give(EPropId.misc_birdfood, 100);
        Run(new ItemOperateRequest("upgradePlayer").ResearchUpgrade(EPlayerUpgrade.homebaseHeart));
        var heart = SdkManager.Player.GetItem(EPlayerUpgrade.homebaseHeart);
        Assert.Equal((1, 1), (heart.Cnt, heart.Level));       // unlocked at level 1
        Assert.Equal(0, Count(EPropId.misc_birdfood));
        Assert.ThrowsAny<System.Exception>(() => Run(new ItemOperateRequest("upgradePlayer").ResearchUpgrade(EPlayerUpgrade.homebaseHeart)));
        Assert.Equal(1, SdkManager.Player.GetItem(EPlayerUpgrade.homebaseHeart).Level);

        Give(EPropId.pi_assemblyWarrior_i, 1);
        Give(EPropId.misc_scroll_s, 3);
        Run(new ItemOperateRequest("trainCampUpgrade").TrainCampUpgrade(EPropId.pi_assemblyWarrior_i));
        Run(new ItemOperateRequest("trainCampUpgrade").TrainCampUpgrade(EPropId.pi_assemblyWarrior_i));
        Assert.Equal(2, SdkManager.Player.GetItem(EPropId.pi_assemblyWarrior_i).Level);
        Assert.Equal(0, Count(EPropId.misc_scroll_s));        // level 0→1 costs 1, 1→2 costs 2
    }
}
