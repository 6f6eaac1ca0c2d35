using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using Xunit;

// M25 detail pop-ups in the host's battle: a long press on the top bar's coin icon, a card or the skill button shows its
// name and info (DetailViewAssets maps the icon to its prop or skill) until the finger lifts; a short press, or one on an
// icon the assets don't map (the pause button), shows nothing.
[Collection("Game 6 battle HUD")]
public class BattleHudDetailTests
{
    readonly Game _game;
    public BattleHudDetailTests(Game game) => _game = game;

    internal void Press(GameObject target, int frames)
    {
        var touch = new Gesture { fingerIndex = 0, pickedUIElement = target };
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchStart, touch);
        for (var i = 0; i < frames; i++)
        {
            _game.Step();
            EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, touch);
        }
        _game.Step();
    }

    internal void Lift(GameObject target)
    {
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { fingerIndex = 0, pickedUIElement = target });
        _game.Step();
    }

    [Fact]
    public void M25_ALongPressOnTheCoinIconShowsItsDetailUntilTheFingerLifts()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        var icon = _game.Find("coinIcon");

        Press(icon, 10); // a tap, not a long press
        Assert.False(DetailController.IsShowDetail());
        Lift(icon);

        Press(icon, 40);
        Assert.True(DetailController.IsShowDetail());
        var view = DetailController.instance.detailViews[0];
        Assert.Equal("Coin", view.layoutTitleTxt.text);                                 // the texts of the prop table's name for it
        Assert.StartsWith("Pays for the cards", view.layoutInfoTxt.text);
        Lift(icon);
        Assert.False(DetailController.IsShowDetail());

        // a card of the hand (the deck's three are dealt) and the skill button: looked up by the card's icon, the skill's
        foreach (var (target, name, info) in new[] {
            (Object.FindObjectsOfType<BuildBtn>().First(b => b.id == EPropId.bd_arrowTower_i).gameObject, "Arrow tower", "Shoots arrows"),
            (_game.Find("SkillBtn"), "Thunder strike", "Strikes and shocks") })
        {
            Press(target, 40);
            Assert.True(DetailController.IsShowDetail());
            Assert.Equal(name, view.layoutTitleTxt.text);
            Assert.StartsWith(info, view.layoutInfoTxt.text);
            Lift(target);
        }

        var pause = _game.Find("UIPauseBtn");                                           // nothing to tell of it
        Press(pause, 40);
        Assert.False(DetailController.IsShowDetail());
        Assert.True(DetailController.instance.lastDetail.nothingToShow);
        Lift(pause);
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
