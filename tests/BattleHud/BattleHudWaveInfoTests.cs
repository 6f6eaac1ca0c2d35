using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The map panel's wave info: in the first encounter (two towers on the building land) it reads the wave that runs
// and its bar reads a third, two thirds and full as its three waves are cleared, never going back while one runs; in
// infinity, whose every tenth wave is a boss wave, its boss button names the boss when tapped, and a tap beside the
// detail closes it.
[Collection("Game 6 battle HUD")]
public class BattleHudWaveInfoTests : BattleHudTest
{
    public BattleHudWaveInfoTests(Game game) : base(game) { }

    [Fact]
    public void TheWaveInfoReadsTheWaveAndItsProgressAsWavesAreCleared()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        var info = _game.Find("WaveInfo").GetComponent<WaveInfo>();
        Assert.Equal("Wave 1/3", info.waveText.text);
        Assert.Equal(0f, info.sliderBar.localScale.x);
        DragCard(EPropId.bd_arrowTower_i, BuildLand() + Vector3.left);
        DragCard(EPropId.bd_artillery_i, BuildLand() + Vector3.right);
        NextWave();
        var wm = WaveManager.Instance;
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && wm.ClearedWaveCount == 1, 60 * 60), "wave 1 cleared");
        _game.Step(40);
        Assert.InRange(info.sliderBar.localScale.x, 0.3f, 0.37f); // a third
        _game.Step(30);
        NextWave();
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && wm.WaveCount == 2, 600), "wave 2 began");
        Assert.Equal("Wave 2/3", info.waveText.text);
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && wm.ClearedWaveCount == 2, 60 * 60), "wave 2 cleared");
        _game.Step(40);
        var bar = info.sliderBar.localScale.x;
        Assert.InRange(bar, 0.63f, 0.7f); // two thirds
        _game.Step(30);
        NextWave(); // wave 3, played to the win: the bar never goes back while it runs, and is full
        var low = bar;
        Assert.True(_game.Until(() => { BattleFxPlay.PickCurse(_game); low = Mathf.Min(low, info.sliderBar.localScale.x); return GameManager.Instance.SceneManager_TD.bGameOver; }, 60 * 60), "wave 3 over");
        Assert.Equal(3, wm.ClearedWaveCount);
        Assert.Equal(bar, low);
        _game.Step(40);
        Assert.InRange(info.sliderBar.localScale.x, 0.99f, 1.01f); // full
        _game.NoNewErrors();
        _game.ToCamp();
    }

    [Fact]
    public void InInfinityTheWaveInfosBossButtonNamesTheBossWhenTapped()
    {
        BattleTests.ToInfinityBattle(_game);
        try
        {
            _game.NoNewErrors();
            var boss = _game.Find("BossIndicateBtn");
            Assert.True(_game.Until(() => boss.activeInHierarchy));
            _game.Step(30);
            Assert.True(_game.Press("BossIndicateBtn"));
            _game.Step(5);
            Assert.True(WaveInfo.ShowDetailPanel);
            var detail = boss.transform.Find("detailPanel");
            Assert.Equal(new[] { "Boss in 10 waves", "Crab", "Walks to your home base and bites the warriors in its way" },
                new[] { "wave", "name", "info" }.Select(n => detail.Find(n).GetComponent<Text>().text));
            _game.Step(30);
            ExecuteEvents.Execute(_game.Find("PassMask"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            _game.Step(5);
            Assert.False(WaveInfo.ShowDetailPanel);
            _game.NoNewErrors();
        }
        finally { BattleTests.GiveUpInfinity(_game); }
    }
}
