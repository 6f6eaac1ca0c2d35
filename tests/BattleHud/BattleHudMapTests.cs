using System;
using System.Linq;
using UnityEngine.UI;
using Xunit;

// The map panel in the host's battle: its timer is hidden until the player starts the first wave, then shows the
// battle's time (minutes:seconds) as it runs.
[Collection("Game 6 battle HUD")]
public class BattleHudMapTests : BattleHudTest
{
    public BattleHudMapTests(Game game) : base(game) { }

    [Fact]
    public void TheMapPanelsTimerShowsWithTheFirstWaveAndCountsTheBattlesTime()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        var timer = _game.Find("TimeText");
        Assert.False(timer.activeSelf);

        NextWave();
        Assert.True(_game.Until(() => timer.activeSelf && GameManager.Instance.SceneManager_TD.GameTime > 2, 600));
        _game.Step();
        var time = TimeSpan.FromSeconds(MissionManager.Instance.AvailMissionList.Sum(m => m.gameTime) + GameManager.Instance.SceneManager_TD.GameTime);
        var shown = TimeSpan.ParseExact(timer.GetComponentInChildren<Text>().text, @"mm\:ss", null);
        Assert.InRange((time - shown).TotalSeconds, 0, 1); // shown as of its last frame, in whole seconds
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
