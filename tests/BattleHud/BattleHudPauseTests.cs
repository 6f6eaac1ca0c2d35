using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Speed and pause in the host's battle: the speed button cycles fast, slow, normal; the pause button opens the
// pause panel on its status page with the battle's waves, holding time still over the chosen speed; its back button
// resumes at that speed, and its give-up button takes the player back to the camp.
[Collection("Game 6 battle HUD")]
public class BattleHudPauseTests
{
    readonly Game _game;
    public BattleHudPauseTests(Game game) => _game = game;

    [Fact]
    public void SpeedCyclesAndThePausePanelHoldsTimeResumesAndGivesUp()
    {
        _game.ToBattle();
        var speed = _game.Find("SpeedUpBtn");
        void Speed() { ExecuteEvents.Execute(speed, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler); _game.Step(); }
        Speed();
        Assert.Equal(1.6f, Time.timeScale, 3);

        Assert.True(_game.Press("UIPauseBtn"));
        _game.Step(30);
        var panel = UIManager.Instance.PausePanel;
        Assert.True(panel.bActive && panel.status.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains($"{WaveManager.Instance.ClearedWaveCount}/{GameManager.Instance.SceneManager_TD.currentMission.TotalWaveCount}",
            panel.status.roundNum.text);
        Assert.True(_game.Press("SettingBackBtn"));
        _game.Step(30);
        Assert.False(panel.bActive);
        Assert.Equal(1.6f, Time.timeScale, 3);

        Speed();
        Assert.Equal(0.4f, Time.timeScale, 3);
        Speed();
        Assert.Equal(1f, Time.timeScale, 3);

        Assert.True(_game.Press("UIPauseBtn"));
        _game.Step(30);
        Assert.True(_game.Press("giveupBtn"));
        Assert.True(_game.Until(Scenes.CampReady, 1500));
        Assert.Equal(1f, Time.timeScale);
        _game.NoNewErrors();
    }
}
