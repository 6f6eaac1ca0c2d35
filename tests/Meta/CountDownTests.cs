using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Camp mission panel: the simulate-training countdown restarts for the next week once the current one ends.
[Collection("Engine")]
public class CountDownTests
{
    [Fact]
    public void RefreshCountdownRollsOverToTheNextPeriodInsteadOfStoppingAtZero()
    {
        var go = new GameObject("countdown");
        go.AddComponent<Text>();
        var countdown = go.AddComponent<RefreshCountDownText>();
        var ended = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600 * 24 - 100; // ended a day and 100 s ago

        countdown.BeginCountDown(ended, 3600 * 24 * 7);
        Engine.Step();

        // next end: 7 days after the last one, i.e. 5 days 23 h 58 min 20 s from now (give a few seconds of slack)
        var shown = countdown.text.text;
        Assert.StartsWith("5d 23:58:", shown);
    }
}
