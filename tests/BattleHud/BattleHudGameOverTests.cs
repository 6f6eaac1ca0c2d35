using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A battle lost by leaks (the home base's breakdown played): the result banner, the next-level bar and the data
// panel open with the battle's waves and leaked enemies; the data panel's back-to-camp takes the player to the camp,
// no error logged.
[Collection("Game 6 battle HUD")]
public class BattleHudGameOverTests
{
    readonly Game _game;
    public BattleHudGameOverTests(Game game) => _game = game;

    [Fact]
    public void ALostBattleShowsItsPanelsAndTheDataPanelGoesBackToTheCamp()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        LoseByLeaks(_game);
        var ui = UIManager.Instance;
        Assert.True(_game.Until(() => ui.UIDataPanel.bActive, 600));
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

    /// <summary>
    /// Loses the level by play: one heart left (the console's "HomeHeartValue 1"), the waves called by their button
    /// until a crab leaks it away, the free revive taken, then the next leak.
    /// </summary>
    static void LoseByLeaks(Game game)
    {
        DebugCommands.HomeHeartValue(1);
        bool Play(System.Func<bool> until) => game.Until(() => { if (!CardsTests.PickCurse()) CardsTests.PressNextWave(); return until(); }, 60 * 120);
        Assert.True(Play(() => GameObject.Find("ConfirmBtn") is { activeInHierarchy: true }), "the free revive offered");
        Assert.True(game.Press("ConfirmBtn"));
        Assert.True(Play(() => GameManager.Instance.SceneManager_TD.bGameOver), "the level lost");
    }

    /// <summary>The next-level bar's button, tapped as the player would (shown and enabled).</summary>
    static void Tap(Transform btn)
    {
        Assert.True(btn.gameObject.activeInHierarchy && btn.GetComponent<Button>().interactable);
        btn.GetComponent<Button>().onClick.Invoke();
    }

    // The next-level bar after a loss: retry replays the level in a fresh battle, back to town returns to the camp.
    [Fact]
    public void ALostBattlesNextLevelBarRetriesTheLevelAndGoesBackToTown()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        UINextLevelPanel Bar() => UIManager.Instance.UINextLevelPanel; // the battle scene's own (a retry loads a new one)
        var lost = GameManager.Instance.SceneManager_TD;
        LoseByLeaks(_game);
        Assert.True(_game.Until(() => Bar().bActive, 600));
        Tap(Bar().retryBtn);
        Assert.True(_game.Until(() => GameManager.Instance.SceneManager_TD != lost, 1500));
        BattleTests.TakeDeal(_game);
        Assert.False(GameManager.Instance.SceneManager_TD.bGameOver);
        Assert.Equal(0, WaveManager.Instance.WaveCount);

        LoseByLeaks(_game);
        Assert.True(_game.Until(() => Bar().bActive, 600));
        Tap(Bar().backTownBtn);
        Assert.True(_game.Until(Scenes.CampReady, 1500));
        Assert.Equal(1f, Time.timeScale);
        _game.NoNewErrors();
    }
}
