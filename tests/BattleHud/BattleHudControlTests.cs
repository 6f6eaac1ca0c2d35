using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using Xunit;

// The drag-click placing mode, the played card's discard and the remove controls in the host's battle: a card dragged onto
// a building land waits there with the control indicator (confirm, cancel); a finger holding the tower moves it a cell,
// the indicator's confirm builds it at its price and discards its card; with the remove button on, a finger held on the
// tower fills the removal progress and tears it down, its card back in the pile and its refund paid (none before the
// camp's upgrade); a tap on a placed tower shows the indicator's check controls, and their delete tears it down.
[Collection("Game 6 battle HUD")]
public class BattleHudControlTests : BattleHudTest
{
    public BattleHudControlTests(Game game) : base(game) { }

    [Fact]
    public void TheControlIndicatorMovesConfirmsAndDeletesATowerAndAHeldTouchInRemoveModeTearsItDown()
    {
        _game.ToBattle();
        var mode = GameManager.Instance.placingMode.Value;
        PlacingMode("modeToggle3");
        Assert.True(GameManager.Instance.PlaceModeIsDragClick());
        var bm = BuildManager.Instance;
        var coins = PlayerController.Instance.Coin.Value;

        // the card dragged from the bar onto the first building land: the tower waits there with the indicator
        DragCard(EPropId.bd_arrowTower_i, BuildLand());
        var indicator = UIManager.Instance.controlIndicator;
        Assert.True(indicator.gameObject.activeSelf && indicator.layoutConfirmBtn.gameObject.activeSelf && indicator.layoutCancelBtn.gameObject.activeSelf);
        var tower = bm.newBuilding;
        var at = tower.position;

        // a finger holds the tower and moves it a cell right
        Touch(EasyTouch.EvtType.On_TouchStart, OnScreen(at));
        for (var f = 0; f <= 10; f++, _game.Step()) Touch(EasyTouch.EvtType.On_TouchDown, OnScreen(at + Vector3.right * f / 10f));
        Touch(EasyTouch.EvtType.On_TouchUp, OnScreen(at + Vector3.right));
        _game.Step(5);
        Assert.Equal(at + Vector3.right, tower.position);
        Assert.True(_game.Press("layoutConfirmBtn"));
        _game.Step(5);
        Assert.False(indicator.gameObject.activeSelf);
        var built = Assert.Single(bm.PlacedBuildingsList);
        Assert.Equal(at + Vector3.right, built.transform.position);
        Assert.Equal(coins - 5, PlayerController.Instance.Coin.Value);
        Assert.Equal(EPropId.bd_arrowTower_i, Assert.Single(bm.DiscardCards).id);         // the played card discarded
        Assert.Equal($"1|{bm.InPileCards.Count}", Remain());

        // the remove button on, a finger held on the tower: the progress fills and the tower comes down
        var refund = BuildManager.GetRemoveBdReturnPrice(built);
        Tap(_game.Find("BuildRemoveBtn"));
        Assert.True(bm.bRemovingBd);
        Touch(EasyTouch.EvtType.On_TouchStart, OnScreen(built.transform.position));
        _game.Step();
        Assert.True(bm.removingProgressBar.gameObject.activeInHierarchy);
        Assert.True(_game.Until(() => bm.PlacedBuildingsList.Count == 0, 120));
        Touch(EasyTouch.EvtType.On_TouchUp, OnScreen(at + Vector3.right));
        Assert.Contains(bm.InPileCards, c => c.id == EPropId.bd_arrowTower_i);          // its card back in the pile
        Assert.Empty(bm.DiscardCards);
        Assert.Equal($"0|{bm.InPileCards.Count}", Remain());
        Assert.Equal(coins - 5 + refund, PlayerController.Instance.Coin.Value);
        _game.Step(70); // the remove button takes a second press after a second
        Tap(_game.Find("BuildRemoveBtn"));
        Assert.False(bm.bRemovingBd);

        // a tap on a placed tower shows its check controls, whose delete tears it down too
        DragCard(EPropId.bd_artillery_i, BuildLand());
        Assert.True(_game.Press("layoutConfirmBtn"));
        _game.Step(5);
        var artillery = OnScreen(Assert.Single(bm.PlacedBuildingsList).transform.position);
        Touch(EasyTouch.EvtType.On_TouchStart, artillery);
        _game.Step(3);
        Touch(EasyTouch.EvtType.On_TouchUp, artillery);
        _game.Step(5);
        Assert.True(_game.Press("layoutDeleteBtn"));
        Assert.Empty(bm.PlacedBuildingsList);
        Assert.Equal(1f, Time.timeScale);
        PlacingMode("modeToggle" + (mode + 1)); // the player's own mode again
        _game.NoNewErrors();
        _game.ToCamp();
    }

    /// <summary>The refresh button's discard|pile count.</summary>
    string Remain() => _game.Find("RefreshBdBtn").transform.Find("remain").GetComponent<UnityEngine.UI.Text>().text;
}
