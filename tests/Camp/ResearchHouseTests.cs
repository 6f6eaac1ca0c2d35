using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>M33: the research house's panel lists the player upgrades; one the player doesn't hold yet shows no upgrade button.</summary>
[Collection("Game 2 camp")]
public class ResearchHouseTests
{
    readonly Game _game;
    public ResearchHouseTests(Game game) => _game = game;

    [Fact]
    public void ALockedUpgradeIsListedWithoutItsUpgradeButton()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        CampPanels.Tap(_game.Find("ResearchHouse"));
        _game.Step(30);
        var panel = UIResearchPanel.instance;
        Assert.True(panel.bActive);
        Assert.False(SdkManager.Player.Exist(EPlayerUpgrade.homebaseHeart));
        var content = panel.playerUpgradePage.GetChild(0).GetChild(0);
        var hearts = Enumerable.Range(0, content.childCount).Select(content.GetChild)
            .Single(r => r.gameObject.activeSelf && r.Find("name")?.GetComponent<Text>().text == "Home base hearts");
        Assert.False(hearts.Find("ugBtn").gameObject.activeSelf);
        Assert.Equal(0, CraftManager.Instance.PlayerUpgradeDataDict[EPlayerUpgrade.homebaseHeart].lv);
        Assert.True(CampPanels.Press(panel.transform.Find("backBtn").GetComponent<Button>()));
        _game.Step(30);
        Assert.False(panel.bActive);
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
