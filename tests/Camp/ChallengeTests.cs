using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Encounter 1 won (the debug console's "GameClear"), its data panel offers the challenge: the challenge
/// panel lists the waves' rewards; started, its first wave cleared brings the panel back to continue, the second to give
/// up, which pays the two cleared waves' rewards.</summary>
[Collection("Game 2 camp")]
public class ChallengeTests
{
    readonly Game _game;
    public ChallengeTests(Game game) => _game = game;

    static int Food => CampPlay.Count(EPropId.misc_birdfood);

    /// <summary>The next wave's button pressed (the curse offered before it taken), its wave's enemies killed by the
    /// console; true once the panel is back.</summary>
    bool ClearAWave(UIChallengePanel panel)
    {
        var wave = WaveManager.Instance.WaveCount;
        var btn = Object.FindObjectsOfType<NextWaveBtn>().First(b => b.gameObject.activeInHierarchy);
        ExecuteEvents.Execute(btn.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(btn.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        Assert.True(_game.Until(() =>
        {
            var curse = Object.FindObjectOfType<UICurseSelectPanel>(); // the curse the level offers before a wave: the first taken
            if (curse && curse.bActive) CampPanels.Press(curse.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>());
            return WaveManager.Instance.WaveCount > wave && Object.FindObjectsOfType<Enemy>().Length > 0;
        }, 300));
        Assert.Equal("KillEnemies done", Proxima.ProximaConsole.Run("KillEnemies"));
        return _game.Until(() => panel.gameObject.activeSelf, 600);
    }

    /// <summary>The rewards pop-up tapped away once it has shown.</summary>
    void CloseRewards()
    {
        var display = UIManager.Instance.UIItemDisplayPanel;
        Assert.True(_game.Until(() => display.bActive, 600));
        Assert.True(_game.Until(() => { CampPanels.Press(display.GetComponent<Button>()); return !display.bActive; }, 300));
    }

    [Fact]
    public void AChallengeIsStartedContinuedAndGivenUpForItsWavesRewards()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        CampPanels.ChooseMission(1, ETeamId.warMaster);
        BattleTests.TakeDeal(_game);
        Assert.Equal("GameClear done", Proxima.ProximaConsole.Run("GameClear"));
        var ui = UIManager.Instance;
        CloseRewards();
        Assert.True(_game.Until(() => ui.UIDataPanel.bActive && ui.UIDataPanel.gameObjectChallengeBtn.gameObject.activeInHierarchy, 600));
        Assert.True(CampPanels.Press(ui.UIDataPanel.gameObjectChallengeBtn));
        _game.Step(10);
        var panel = ui.UIChallengePanel;
        Assert.True(panel.startChallengeBtn.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "20", "40", "60", "80", "100" }, panel.rewardList.GetComponentsInChildren<UIChallengeReward>().Select(r => r.objectItem.number.text));

        var food = Food;
        Assert.True(CampPanels.Press(panel.startChallengeBtn));
        _game.Step(30);
        Assert.True(panel.inChallenge);
        Assert.True(ClearAWave(panel));
        Assert.Equal(0, Time.timeScale); // the battle waits on the panel
        Assert.Matches(@"^Wave \d+ cleared$", panel.continueTitle.text);
        Assert.True(panel.rewardList.GetChild(0).GetComponent<UIChallengeReward>().finishIcon.gameObject.activeSelf);
        Assert.True(CampPanels.Press(panel.continueChallengeBtn));
        _game.Step(10);
        Assert.Equal(1, Time.timeScale);
        Assert.True(ClearAWave(panel), $"wave {WaveManager.Instance.WaveCount} cleared {WaveManager.Instance.ClearedWaveCount} buttons " + string.Join(",", Object.FindObjectsOfType<Button>().Where(b => b.gameObject.activeInHierarchy).Select(b => b.name)));
        Assert.True(CampPanels.Press(panel.giveUpBtn));
        Assert.True(_game.Until(() => Food == food + 20 + 40, 600), $"{Food - food} bird food");
        CloseRewards();
        Assert.True(_game.Until(() => ui.UIDataPanel.bActive, 300));
        _game.ToCamp();
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
