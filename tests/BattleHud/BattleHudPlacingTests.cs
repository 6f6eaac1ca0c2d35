using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// B4 click-mode placing in the host's battle: the player picks "click" on the pause panel's game settings; a tap on a
// card puts its tower at the view's centre (the home land, where nothing is built) with the placing panel, whose
// confirm is off there and whose cancel takes the tower away, nothing paid.
[Collection("Game 6 battle HUD")]
public class BattleHudPlacingTests
{
    readonly Game _game;
    public BattleHudPlacingTests(Game game) => _game = game;

    [Fact]
    public void B4_InClickModeATappedCardShowsThePlacingPanelWhoseCancelTakesTheTowerAway()
    {
        _game.ToBattle();
        var mode = GameManager.Instance.placingMode.Value;
        PlacingMode("modeToggle1");
        Assert.True(GameManager.Instance.PlaceModeIsClick());
        _game.NoNewErrors();

        var bm = BuildManager.Instance;
        var coins = PlayerController.Instance.Coin.Value;
        BattleHudHandTests.Tap(UIManager.Instance.UIBuildPanel.GetComponentsInChildren<BuildBtn>().First().gameObject);
        _game.Step(10);
        var panel = UIManager.Instance.UIPlacingControlPanel;
        Assert.True(panel.bActive && bm.newBuilding);

        // the view's centre is the home land, the player's own ground: no building there, so only cancel is offered
        Assert.False(panel.confirmBdBtn.interactable);
        Assert.True(_game.Press("cancelBdBtn"));
        _game.Step(10);
        Assert.False(panel.bActive);
        Assert.Equal(EPropId.none, bm.newBuildingId);
        Assert.Empty(bm.PlacedBuildingsList);
        Assert.Equal(coins, PlayerController.Instance.Coin.Value);
        Assert.Equal(1f, Time.timeScale);
        PlacingMode("modeToggle" + (mode + 1)); // the player's own mode again
        _game.NoNewErrors();
        _game.ToCamp();
    }

    /// <summary>Picks a placing mode on the pause panel's game settings and resumes.</summary>
    void PlacingMode(string toggle)
    {
        Assert.True(_game.Press("UIPauseBtn"));
        _game.Step(30);
        Assert.True(_game.Press("settingBtn"));
        _game.Step(5);
        Assert.True(_game.Press("gameBtn"));
        _game.Step(5);
        ExecuteEvents.Execute(_game.Find(toggle), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Assert.True(_game.Press("SettingBackBtn"));
        _game.Step(30);
    }
}
