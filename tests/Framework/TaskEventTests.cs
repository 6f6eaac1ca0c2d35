using Xunit;

// A task target counts the game-wide claim message while its delegates are registered.
[Collection("Engine")]
public class TaskEventTests
{
    [Fact]
    public void AchievementTaskCountsClaimMessagesUntilItsDelegatesAreRemoved()
    {
        var target = new AchievementAchievedTargetTimes { targetValue = 1 };
        var achieved = 0;
        target.OnTargetAchieve += () => achieved++;
        target.AddDelegate();

        Events.AchievementRewardClaimed.Send();
        Assert.Equal(1, target.TargetProgress);
        Assert.Equal(1, achieved);

        target.RemoveDelegate();
        Events.AchievementRewardClaimed.Send();
        Assert.Equal(1, target.TargetProgress);
    }
}
