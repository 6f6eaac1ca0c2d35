using UnityEngine;
using UnityEngine.UI;
using Xunit;

// B16 a lost battle (the debug console's "GG", the battle has no enemies to lose to yet): the result banner, the
// next-level bar and the data panel open with the battle's waves and leaked enemies; the data panel's back-to-camp
// takes the player to the camp, no error logged.
[Collection("Game 6 battle HUD")]
public class BattleHudGameOverTests
{
    readonly Game _game;
    public BattleHudGameOverTests(Game game) => _game = game;

    [Fact]
    public void B16_ALostBattleShowsItsPanelsAndTheDataPanelGoesBackToTheCamp()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        DebugCommands.GG(); // what the console runs for the typed "GG"
        var ui = UIManager.Instance;
        Assert.True(_game.Until(() => ui.UIDataPanel.bActive, 300));
        Assert.True(ui.UIGameOverPanel.bActive && ui.UINextLevelPanel.bActive);
        Assert.True(ui.UIGameOverPanel.dataBtn.gameObject.activeSelf);                  // a loss offers the data panel
        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        Assert.Equal($"{WaveManager.Instance.WaveCount}/{mission.TotalWaveCount}", ui.UIDataPanel.waveTxtTxt1.text);
        Assert.Equal($"{HomeBaseController.Instance.LeakEnemy.Count}", ui.UIDataPanel.leakEnemyTxt1Txt.text);
        Assert.False(ui.UIDataPanel.titleStarPanel.gameObject.activeSelf);              // no stars for a loss
        Assert.True(ui.UIDataPanel.retryBtn.gameObject.activeSelf);

        Assert.True(_game.Press("backCampBtn"));
        Assert.True(_game.Until(Scenes.CampReady, 1500));
        Assert.Equal(1f, Time.timeScale);
        _game.NoNewErrors();
    }
}
