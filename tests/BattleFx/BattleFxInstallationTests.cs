using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The installations a level's lands bring on their blue dots (LandGenerator -> LandManager.SetupLand), through the host's
// battle: a tap on one (EasyTouch down/up -> PlayerController.Interact) opens its window (UIInteractiveWindowPanel).
[Collection("Game 5 battle skills")]
public class BattleFxInstallationTests
{
    readonly Game _game;
    public BattleFxInstallationTests(Game game) => _game = game;

    // The second wave's land carries a slot machine (it rises as the first wave is under way); its window offers a pull for 5 coins. Each pull takes the
    // coins and, won, pays the bonus pool out as coins that are collected; after its two pulls it goes.
    [Fact]
    public void TheSlotMachineOnALandTakesCoinsAndPaysOut()
    {
        _game.ToBattle();
        var errors = _game.Errors.Count;
        for (var wave = 1; wave <= 2; wave++)   // the first and second waves started on their button
        {
            BattleFxPlay.NextWave(_game);
            Assert.True(_game.Until(() => WaveManager.Instance.WaveCount >= wave, 600));
        }
        Assert.True(_game.Until(() => Object.FindObjectsOfType<SlotMachine>().Any(), 60 * 10));
        var slot = Object.FindObjectsOfType<SlotMachine>().Single();
        var window = UIManager.Instance.UIInteractiveWindowPanel;
        var coin = PlayerController.Instance.Coin;
        for (var pull = 0; pull < 2; pull++)
        {
            var before = coin.Value;
            Touch(EasyTouch.EvtType.On_TouchStart, slot.transform.position);
            _game.Step(2);
            Touch(EasyTouch.EvtType.On_TouchUp, slot.transform.position);
            Assert.True(_game.Until(() => window.bActive, 60));
            Assert.Equal("Slot machine", window.transform.GetChild(1).GetComponentInChildren<Text>().text); // its name, not its term
            var price = window.transform.GetChild(2).GetChild(0).GetChild(4).GetComponent<Button>();
            Assert.Equal("5", price.GetComponentInChildren<Text>().text);
            Assert.True(price.interactable);
            Click(price);
            Assert.True(_game.Until(() => !window.bActive, 300));
            Assert.Equal(before - 5, coin.Value);                           // the pull's price taken
            var won = false;                                                 // the pool paid out of its spout
            Assert.True(_game.Until(() => { won |= Object.FindObjectsOfType<Item>().Any(); return slot.canInteract; }, 300)); // the reels have stopped
            Assert.True(_game.Until(() => Object.FindObjectsOfType<Item>().Length == 0, 300));
            Assert.True(coin.Value >= before - 5 + (won ? 14 : 0));         // a win's pool (14, and each lost pull's price) collected; a wave's coins may come in too
        }
        Assert.True(_game.Until(() => !slot || !slot.gameObject.activeInHierarchy, 300));  // its two pulls spent
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }

    // The third wave's land carries a piggy bank (it rises with the third wave). Its window offers a
    // deposit (8 coins, saved with 2 of interest) and a withdrawal (free, up to 12 of the coins saved).
    [Fact]
    public void ThePiggyBankSavesCoinsWithInterestAndGivesThemBack()
    {
        var (bank, errors) = PiggyBank();
        var coin = PlayerController.Instance.Coin;
        var (coins, saved) = (coin.Value, GameManager.Instance.PiggyBankCoin);
        var deposit = Open(bank).GetChild(0);
        Assert.Equal("8", deposit.GetChild(4).GetComponentInChildren<Text>().text);
        Click(deposit.GetChild(4).GetComponent<Button>());
        Assert.True(_game.Until(() => !UIManager.Instance.UIInteractiveWindowPanel.bActive, 300));
        Assert.Equal(coins - 8, coin.Value);
        Assert.Equal(saved + 10, GameManager.Instance.PiggyBankCoin);

        var withdrawal = Open(bank).GetChild(1);
        Assert.True(withdrawal.GetChild(3).gameObject.activeSelf);        // free
        Click(withdrawal.GetChild(0).GetComponent<Button>());
        Assert.True(_game.Until(() => !UIManager.Instance.UIInteractiveWindowPanel.bActive, 300));
        var back = Mathf.Min(saved + 10, 12);
        Assert.Equal(coins - 8 + back, coin.Value);
        Assert.Equal(saved + 10 - back, GameManager.Instance.PiggyBankCoin);
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }

    // A trade is refused without its coins: once the player holds less than the piggy bank's deposit, its price
    // button and card are shut and a tap on them takes nothing; a free trade (the withdrawal) still goes.
    [Fact]
    public void ATradeIsRefusedWithoutItsCoins()
    {
        var (bank, errors) = PiggyBank();
        var coin = PlayerController.Instance.Coin;
        while (coin.Value >= 8)                                          // the player saves all he can
        {
            Click(Open(bank).GetChild(0).GetChild(4).GetComponent<Button>());
            Assert.True(_game.Until(() => !UIManager.Instance.UIInteractiveWindowPanel.bActive, 300));
        }
        var (coins, saved) = (coin.Value, GameManager.Instance.PiggyBankCoin);
        var deposit = Open(bank).GetChild(0);
        Assert.False(deposit.GetChild(4).GetComponent<Button>().interactable);
        Assert.False(deposit.GetChild(0).GetComponent<Button>().interactable);
        Click(deposit.GetChild(4).GetComponent<Button>());
        Click(deposit.GetChild(0).GetComponent<Button>());
        _game.Step(30);
        Assert.True(UIManager.Instance.UIInteractiveWindowPanel.bActive);
        Assert.Equal((coins, saved), (coin.Value, GameManager.Instance.PiggyBankCoin));

        Click(UIManager.Instance.UIInteractiveWindowPanel.transform.GetChild(2).GetChild(1).GetChild(0).GetComponent<Button>());
        Assert.True(_game.Until(() => !UIManager.Instance.UIInteractiveWindowPanel.bActive, 300));
        Assert.True(coin.Value > coins);
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }

    /// <summary>A fresh battle whose three waves were started on their button: the third wave's land and its piggy bank have risen.</summary>
    (PiggyBank, int) PiggyBank()
    {
        _game.ToBattle();
        var errors = _game.Errors.Count;
        for (var wave = 1; wave <= 3; wave++)
        {
            BattleFxPlay.NextWave(_game);
            Assert.True(_game.Until(() => WaveManager.Instance.WaveCount >= wave, 600));
        }
        Assert.True(_game.Until(() => Object.FindObjectsOfType<PiggyBank>().Any(b => b.canInteract), 60 * 30));
        return (Object.FindObjectsOfType<PiggyBank>().Single(), errors);
    }

    /// <summary>Taps the installation once it takes taps again; answers its window's rows.</summary>
    Transform Open(Interactable installation)
    {
        Assert.True(_game.Until(() => installation.canInteract, 300));
        Touch(EasyTouch.EvtType.On_TouchStart, installation.transform.position);
        _game.Step(2);
        Touch(EasyTouch.EvtType.On_TouchUp, installation.transform.position);
        Assert.True(_game.Until(() => UIManager.Instance.UIInteractiveWindowPanel.bActive, 60));
        return UIManager.Instance.UIInteractiveWindowPanel.transform.GetChild(2);
    }

    static void Click(Button button) => UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject,
        new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);

    static void Touch(EasyTouch.EvtType evt, Vector3 world) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = Camera.main.WorldToScreenPoint(world) });
}
