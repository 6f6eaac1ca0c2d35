using Xunit;

// AI possibility requirements, wave doubling and the trap drawer roll through the pseudo random distribution.
[Collection("Engine")]
public class PseudoRandomTests
{
    [Fact]
    public void HitRateMatchesTheChanceAndMissStreaksAreBounded()
    {
        UnityEngine.Random.InitState(7);
        PseudoRandomManager.Instance = null;
        int hits = 0, streak = 0, longest = 0;
        for (int i = 0; i < 20000; i++)
        {
            if (PseudoRandomManager.GetPseudoResult(42, 0.25f)) { hits++; streak = 0; }
            else longest = System.Math.Max(longest, ++streak);
        }
        Assert.InRange(hits / 20000f, 0.23f, 0.27f);
        Assert.True(longest < 12);                 // C(0.25) is about 0.085: the 12th try always hits
        Assert.False(PseudoRandomManager.GetPseudoResult(1, 0f));
        Assert.True(PseudoRandomManager.GetPseudoResult(1, 1f));
    }
}
