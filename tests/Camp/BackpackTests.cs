using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Past the prologue the backpack button opens the backpack: its tabs list the items of their kind in
/// its grid; on the skin tab a skin the player holds is chosen for its team (the new skin's red dot shows on the
/// skin tab until it is seen).</summary>
[Collection("Game 9 camp past the prologue")]
public class BackpackTests
{
    readonly Game _game;
    public BackpackTests(Game game) => _game = game;

    [Fact]
    public void TabsListTheirItemsAndAHeldSkinIsChosen()
    {
        _game.ToCamp();
        ProgressTests.PastThePrologue(_game);
        var errors = _game.Errors.Count;
        Assert.True(_game.Until(() => _game.Find("UIBackpackBtn").activeInHierarchy, 300));
        var dailyPanel = Object.FindObjectOfType<UIDailyRewardPanel>(); // the check-in may pop up first
        if (dailyPanel) CampPanels.Press(dailyPanel.topBackBtn);
        Assert.Equal("AddItem done", Proxima.ProximaConsole.Run("AddItem 15_101")); // the war master's second skin
        Assert.Equal("AddItem done", Proxima.ProximaConsole.Run($"AddItem 8_{(int)EPropId.misc_chest_m}")); // and a medium chest
        Assert.True(_game.Press("UIBackpackBtn"));
        Assert.True(_game.Until(() => Object.FindObjectOfType<UIBackpackPanel>(), 60));
        var backpack = Object.FindObjectOfType<UIBackpackPanel>();
        var tabs = backpack.menuBg.GetComponentsInChildren<BackpackTag>().ToDictionary(t => t.titleTxt.text);
        Assert.True(CampPanels.Press(tabs["Teams"].bgBtn));
        Assert.Contains(backpack.itemStatusList, i => (ETeamId)i.Key == ETeamId.warMaster);     // the teams held (a gifted one too)
        Assert.Equal(backpack.itemStatusList.Count, backpack.midGridUITableView.GetComponentsInChildren<BackpackItem>().Length); // a grid cell each
        string Tapped() // the first cell tapped: its name and count line, as its info shows them
        {
            Assert.True(CampPanels.Press(backpack.midGridUITableView.GetComponentInChildren<BackpackItem>().objectItem.GetComponent<Button>()));
            return backpack.contentTitleTxt.text + " " + backpack.imageCollectionText.text;
        }
        Assert.Matches(@" \[Collected: \d+/3\]$", Tapped());
        Assert.True(CampPanels.Press(tabs["Chests"].bgBtn));
        Assert.All(backpack.itemStatusList, i => Assert.True(((EPropId)i.Key).IsChestItem()));
        Assert.Matches(@"^\w+ chest Owned: \d+$", Tapped());

        bool SkinsDot() => tabs["Skins"].transform.Find("redDot").gameObject.activeSelf;
        Assert.True(SkinsDot());
        Assert.True(CampPanels.Press(tabs["Skins"].bgBtn));
        _game.Step(10);
        Assert.False(backpack.pagesStorePage.gameObject.activeSelf);
        var veteran = backpack.pagesShowPage.GetComponentsInChildren<TeamPortrait>().Single(p => p.nameTxt.text == "War master (veteran)"); // beside the first skin
        Assert.True(CampPanels.Press(veteran.maskImage.GetComponent<Button>()));
        Assert.False(SkinsDot()); // seen
        Assert.True(CampPanels.Press(backpack.pagesShowPageUIBackpackShowPage.confirmBtn)); // use it
        Assert.Equal("ii", TeamManager.Instance.TeamInfoDict[ETeamId.warMaster].currentSkin);
        Assert.True(CampPanels.Press(backpack.transform.Find("backBtn").GetComponent<Button>()));
        Assert.True(_game.Until(() => !backpack.gameObject.activeSelf, 60));
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
