using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using Xunit;

// Click-mode placing in the host's battle: the player picks "click" on the pause panel's game settings; a tap on a
// card puts its tower at the view's centre (the home land, where nothing is built) with the placing panel, whose
// confirm is off there; the finger drags the view onto a building land, the tower moves with it, and confirm builds it
// at its price.
[Collection("Game 6 battle HUD")]
public class BattleHudPlacingTests : BattleHudTest
{
    public BattleHudPlacingTests(Game game) : base(game) { }

    [Fact]
    public void InClickModeATappedCardMovesWithTheViewAndThePlacingPanelsConfirmBuildsIt()
    {
        _game.ToBattle();
        var mode = GameManager.Instance.placingMode.Value;
        PlacingMode("modeToggle1");
        Assert.True(GameManager.Instance.PlaceModeIsClick());
        _game.NoNewErrors();

        var bm = BuildManager.Instance;
        var coins = PlayerController.Instance.Coin.Value;
        Tap(UIManager.Instance.UIBuildPanel.GetComponentsInChildren<BuildBtn>().First().gameObject);
        _game.Step(10);
        var panel = UIManager.Instance.UIPlacingControlPanel;
        Assert.True(panel.bActive && bm.newBuilding);

        // the view's centre is the home land, the player's own ground: nothing is built there
        Assert.False(panel.confirmBdBtn.interactable);

        // a finger drags the view onto the first building land, holds still and lifts: the tower sits there
        var land = LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0);
        var look = UIManager.Instance.UILookAroundPanel.transform;
        var cam = Camera.main;
        var finger = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Touch(EasyTouch.EvtType.On_TouchStart, finger);
        for (var i = 0; i < 40; i++)
        {
            var rest = land.CenterPos - look.position; // the view follows the finger's swipe, a cell at most a frame here
            var step = rest.magnitude > 1 ? rest.normalized : rest;
            Touch(EasyTouch.EvtType.On_TouchDown, finger, cam.WorldToScreenPoint(cam.ScreenToWorldPoint(Vector3.zero) - step));
            _game.Step();
        }
        Touch(EasyTouch.EvtType.On_TouchUp, finger);
        _game.Step(30);
        Assert.True(panel.confirmBdBtn.interactable);
        Assert.True(_game.Press("confirmBdBtn"));
        _game.Step(10);
        Assert.False(panel.bActive);
        Assert.Single(bm.PlacedBuildingsList);
        Assert.Equal(coins - 5, PlayerController.Instance.Coin.Value);                   // the card's price
        Assert.Equal(1f, Time.timeScale);
        PlacingMode("modeToggle" + (mode + 1)); // the player's own mode again
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
