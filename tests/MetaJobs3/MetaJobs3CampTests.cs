using Xunit;
using static MetaJobs3World;

// M33 camp upgrades (research, train camp) through SdkManager, answered by the local server from the server config
// table as the camp panels ask it (the challenge's wave rewards run through the host: tests/Camp/ChallengeTests).
[Collection("Engine")]
public class MetaJobs3CampTests
{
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
