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

    // B18: the second wave's land carries a slot machine (it rises as the first wave is under way); its window offers a pull for 5 coins. Each pull takes the
    // coins and, won, pays the bonus pool out as coins that are collected; after its two pulls it goes.
    [Fact]
    public void B18_TheSlotMachineOnALandTakesCoinsAndPaysOut()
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
            var price = window.transform.GetChild(2).GetChild(0).GetChild(4).GetComponent<Button>();
            Assert.Equal("5", price.GetComponentInChildren<Text>().text);
            Assert.True(price.interactable);
            Click(price);
            Assert.True(_game.Until(() => !window.bActive, 300));
            Assert.Equal(before - 5, coin.Value);                           // the pull's price taken
            Assert.True(_game.Until(() => slot.canInteract, 300));          // the reels have stopped
            Assert.True(_game.Until(() => Object.FindObjectsOfType<Item>().Length == 0, 300));
            Assert.True(coin.Value == before - 5 || coin.Value >= before - 5 + 14); // lost, or won the pool (14, and each lost pull's price)
        }
        Assert.True(_game.Until(() => !slot || !slot.gameObject.activeInHierarchy, 300));  // its two pulls spent
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }

    static void Click(Button button) => UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject,
        new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);

    static void Touch(EasyTouch.EvtType evt, Vector3 world) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = Camera.main.WorldToScreenPoint(world) });
}
