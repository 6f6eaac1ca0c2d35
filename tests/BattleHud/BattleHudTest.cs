using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>What the battle HUD's tests share: the booted game and a player's taps, touches and settings in a battle.</summary>
public abstract class BattleHudTest
{
    protected readonly Game _game;
    protected BattleHudTest(Game game) => _game = game;

    /// <summary>A tap on a HUD control (a finger down and up on it).</summary>
    public static void Tap(GameObject go)
    {
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
    }

    /// <summary>A tap on the next-wave button showing.</summary>
    protected static void NextWave() => Tap(Object.FindObjectsOfType<NextWaveBtn>().First(b => b.gameObject.activeInHierarchy).gameObject);

    /// <summary>The first finger at a screen point (swiped by swipe since its last report), over the ui element if any.</summary>
    protected static void Touch(EasyTouch.EvtType evt, Vector2 screen, Vector2 swipe = default, GameObject ui = null) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = screen, startPosition = screen, swipeVector = swipe, pickedUIElement = ui });

    protected static Vector2 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    /// <summary>The card id dragged from the card bar to a world point by the first finger, and let go there (over the
    /// ui element dropOn if given); during runs while the finger is down there.</summary>
    protected void DragCard(EPropId id, Vector3 world, GameObject dropOn = null, System.Action during = null)
    {
        var card = UIManager.Instance.UIBuildPanel.GetComponentsInChildren<BuildBtn>().First(b => b.id == id && b.interactable);
        var drag = new PointerEventData(EventSystem.current) { position = new Vector2(0, 100000) }; // out of the bar
        card.OnBeginDrag(drag);
        card.OnDrag(drag);
        Touch(EasyTouch.EvtType.On_TouchStart, card.transform.position, ui: card.gameObject);
        for (var f = 0; f <= 20; f++, _game.Step()) Touch(EasyTouch.EvtType.On_TouchDown, OnScreen(Vector3.Lerp(Vector3.zero, world, f / 20f)));
        during?.Invoke();
        Touch(EasyTouch.EvtType.On_TouchUp, OnScreen(world), ui: dropOn);
        card.OnEndDrag(drag);
        _game.Step(10);
    }

    /// <summary>The land beside the home land the level starts with, to build on.</summary>
    protected static Vector3 BuildLand() => LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0).CenterPos;

    /// <summary>Picks a placing mode on the pause panel's game settings and resumes.</summary>
    protected void PlacingMode(string toggle)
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
