using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>M16, M3, M26: past the prologue the backpack button opens the backpack: its tabs list the items of their kind
/// in its grid; on the skin tab a skin the player holds is chosen for its team; a new item's red dots show on its tab and
/// cell, the cell's until its tab is seen.</summary>
[Collection("Game 9 camp past the prologue")]
public class BackpackTests
{
    readonly Game _game;
    public BackpackTests(Game game) => _game = game;

    /// <summary>In the camp past the prologue, the check-in that may pop up first closed.</summary>
    void PastThePrologue()
    {
        _game.ToCamp();
        for (var i = 0; i < 11 && !MissionStoryManager.IsProloguePassed(); i++) Proxima.ProximaConsole.Run("passadv");
        Assert.True(_game.Until(() => _game.Find("UIBackpackBtn").activeInHierarchy, 300));
        var dailyPanel = Object.FindObjectOfType<UIDailyRewardPanel>();
        if (dailyPanel) CampPanels.Press(dailyPanel.topBackBtn);
    }

    void Close(UIBackpackPanel backpack)
    {
        Assert.True(CampPanels.Press(backpack.transform.Find("backBtn").GetComponent<Button>()));
        Assert.True(_game.Until(() => !backpack.gameObject.activeSelf, 60));
    }

    [Fact]
    public void ANewChestsRedDotsShowOnItsTabAndItsCellsClearsOnceItsTabIsSeen()
    {
        PastThePrologue();
        var errors = _game.Errors.Count;
        var chest = EnumDataTable.GetServerItem(EPropId.misc_chest_s);
        Assert.Equal("AddItem done", Proxima.ProximaConsole.Run($"AddItem {chest.Tid}_{chest.Key}"));
        _game.Step(30);
        Assert.True(_game.Press("UIBackpackBtn"));
        Assert.True(_game.Until(() => Object.FindObjectOfType<UIBackpackPanel>(), 60));
        var backpack = Object.FindObjectOfType<UIBackpackPanel>();
        var tab = backpack.menuBg.GetComponentsInChildren<BackpackTag>().Single(t => t.titleTxt.text == "Chests");
        BackpackItem Cell() => backpack.midGridUITableView.GetComponentsInChildren<BackpackItem>().Single(c => Equals(c.objectItem.target, EPropId.misc_chest_s));
        Assert.True(tab.GetComponentInChildren<RedNoteBehaviour>(true).gameObject.activeSelf);
        Assert.True(Cell().redDotRedNoteBehaviour.gameObject.activeSelf);
        Assert.True(CampPanels.Press(tab.bgBtn));
        _game.Step(30);
        Assert.False(Cell().redDotRedNoteBehaviour.gameObject.activeSelf); // seen (the tab's stays while another chest is new)
        Close(backpack);
        Assert.Empty(_game.Errors.Skip(errors));
    }

    [Fact]
    public void TabsListTheirItemsAndAHeldSkinIsChosen()
    {
        PastThePrologue();
        var errors = _game.Errors.Count;
        Assert.Equal("AddItem done", Proxima.ProximaConsole.Run("AddItem 15_101")); // the war master's second skin
        Assert.True(_game.Press("UIBackpackBtn"));
        Assert.True(_game.Until(() => Object.FindObjectOfType<UIBackpackPanel>(), 60));
        var backpack = Object.FindObjectOfType<UIBackpackPanel>();
        var tabs = backpack.menuBg.GetComponentsInChildren<BackpackTag>().ToDictionary(t => t.titleTxt.text);
        Assert.True(CampPanels.Press(tabs["Teams"].bgBtn));
        Assert.Equal(ETeamId.warMaster, (ETeamId)Assert.Single(backpack.itemStatusList).Key);
        Assert.Single(backpack.midGridUITableView.GetComponentsInChildren<BackpackItem>()); // its grid cell
        Assert.True(CampPanels.Press(tabs["Chests"].bgBtn));
        Assert.All(backpack.itemStatusList, i => Assert.True(((EPropId)i.Key).IsChestItem()));

        Assert.True(CampPanels.Press(tabs["Skins"].bgBtn));
        Assert.False(backpack.pagesStorePage.gameObject.activeSelf);
        Assert.Equal("War master (veteran)", backpack.pagesShowPage.GetComponentInChildren<TeamPortrait>().nameTxt.text);
        Assert.True(CampPanels.Press(backpack.pagesShowPageUIBackpackShowPage.confirmBtn)); // use it
        Assert.Equal("ii", TeamManager.Instance.TeamInfoDict[ETeamId.warMaster].currentSkin);
        Close(backpack);
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
