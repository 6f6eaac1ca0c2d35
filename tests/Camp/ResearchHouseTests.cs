using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The research house's panel lists the player upgrades; one the player doesn't hold shows no upgrade
/// button; once held (the debug console's item) it is upgraded at its price in bird food, and the next level's button
/// takes no press while the bird food left doesn't pay for it.</summary>
[Collection("Game 2 camp")]
public class ResearchHouseTests
{
    readonly Game _game;
    public ResearchHouseTests(Game game) => _game = game;

    Transform Hearts()
    {
        var panel = CampPlay.Open(_game, "ResearchHouse", () => UIResearchPanel.instance);
        var content = panel.playerUpgradePage.GetChild(0).GetChild(0);
        return Enumerable.Range(0, content.childCount).Select(content.GetChild)
            .First(r => r.gameObject.activeSelf && r.Find("name")?.GetComponent<Text>().text == "Home base hearts");
    }

    void Close() => CampPlay.Close(_game, UIResearchPanel.instance, UIResearchPanel.instance.transform.Find("backBtn").GetComponent<Button>());

    [Fact]
    public void ALockedUpgradeShowsNoButtonAndAHeldOneIsUpgradedAtItsPrice()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        Assert.False(SdkManager.Player.Exist(EPlayerUpgrade.homebaseHeart));
        Assert.False(Hearts().Find("ugBtn").gameObject.activeSelf);
        var content = UIResearchPanel.instance.playerUpgradePage.GetChild(0).GetChild(0);
        Assert.Contains(Enumerable.Range(0, content.childCount).Select(content.GetChild), r => r.gameObject.activeSelf && r.GetComponentInChildren<Text>().text == "Unlocks after encounter 3");
        Close();

        var heart = EnumDataTable.GetServerItem(EPlayerUpgrade.homebaseHeart);
        Assert.Equal("AddItem done", Proxima.ProximaConsole.Run($"AddItem {heart.Tid}_{heart.Key}"));
        Assert.Equal("AddBirdfood done", Proxima.ProximaConsole.Run($"AddBirdfood {System.Math.Max(0, 100 - ItemManager.birdFood.Value)}"));
        _game.Step(30);
        var food = ItemManager.birdFood.Value;
        var button = Hearts().Find("ugBtn").GetComponent<Button>();
        Assert.Single(Enumerable.Range(0, content.childCount).Select(content.GetChild), r => r.gameObject.activeSelf); // reopened: the held upgrade's row alone, no row of the locked list left shown
        Assert.True(CampPanels.Press(button));
        Assert.True(_game.Until(() => CraftManager.Instance.PlayerUpgradeDataDict[EPlayerUpgrade.homebaseHeart].lv == 1, 120));
        Assert.Equal(food - 100, ItemManager.birdFood.Value);
        Assert.Equal(ItemManager.birdFood.Value >= 200, button.interactable); // the next level's price
        Close();
        Assert.True(_game.Until(() => !Object.FindObjectsOfType<UITips>().Any(t => t.bActive), 300)); // the unlock's tip gone
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
