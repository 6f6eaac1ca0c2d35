using System;
using UnityEngine.UI;
using Xunit;

/// <summary>The camp tests' player steps: a building's panel opened by a tap, a panel closed by its back button, an item counted.</summary>
static class CampPlay
{
    public static int Count(EPropId id) => SdkManager.Player.GetValue<EPropId>(id);

    /// <summary>In the camp, the building tapped; answers its panel, shown.</summary>
    public static T Open<T>(Game game, string building, Func<T> panel) where T : UIPanel
    {
        game.ToCamp();
        CampPanels.Tap(game.Find(building));
        game.Step(30);
        Assert.True(panel().bActive);
        return panel();
    }

    /// <summary>The reward pop-up (the item display) that a claim shows, tapped away as the player does.</summary>
    public static void TapAwayRewards(Game game)
    {
        var display = UIManager.Instance.UIItemDisplayPanel;
        if (game.Until(() => display.bActive, 120)) Assert.True(game.Until(() => { CampPanels.Press(display.GetComponent<Button>()); return !display.bActive; }, 300));
    }

    /// <summary>The panel's back button pressed (again while it stays, as a page goes back first) until it has closed.</summary>
    public static void Close(Game game, UIPanel panel, Button back)
    {
        for (var i = 0; i < 3 && panel.bActive && CampPanels.Press(back); i++) game.Step(30);
        Assert.False(panel.bActive);
    }
}
