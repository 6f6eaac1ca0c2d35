/*
 * Queues a next-frame action and two half-second delays, then steps the engine to check when each
 * one fires.
 */
using UnityEngine;
using Xunit;

// The frame scheduler every scene change and delayed game action rests on.
[Collection("Engine")]
public class UpdateExTests
{
    [Fact]
    public void NextFrameRunWaitsOneFrameAndScaledDelaysStopWhenTimeIsPaused()
    {
        Engine.Reset();
        var order = "";
        UpdateEx.NextFrameRun(() => order += "n");
        UpdateEx.DelayRun(0.5f, () => order += "s");
        UpdateEx.DelayRun(0.5f, () => order += "u", UpdateEx.UpdateType.Late, UpdateEx.TimeType.Unscaled);
        Assert.Equal("", order);

        Engine.Step();
        Assert.Equal("n", order);

        Time.timeScale = 0;
        // Sixty steps are enough for the unscaled delay to fire, while the scaled one stays frozen
        // at timeScale 0.
        Engine.Step(60);
        Assert.Equal("nu", order);

        Time.timeScale = 1;
        Engine.Step(60);
        Assert.Equal("nus", order);
    }
}
