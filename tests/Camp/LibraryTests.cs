using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>M33: the library opens the encyclopedia; each of its pages opens from the pick page with its rows (the
/// shared cards, the sea's crab, the installations, the camp's assistant), shows its team or stage list, and its top
/// bar goes back to the pick page; the library opens again.</summary>
[Collection("Game 2 camp")]
public class LibraryTests
{
    readonly Game _game;
    public LibraryTests(Game game) => _game = game;

    [Fact]
    public void EachPageOpensWithItsRowsAndGoesBack()
    {
        var panel = CampPlay.Open(_game, "Library", () => Object.FindObjectOfType<UIEncyclopediaPanel>());
        var errors = _game.Errors.Count;
        var pages = new[] { (panel.cardPanel, panel.cardUIPanelTop), (panel.enemyPanel, panel.enemyUIPanelTop),
            (panel.installationPanel, panel.installationUIPanelTop), (panel.npcPanel, panel.npcUIPanelTop) };
        var rows = new[] { TeamManager.Instance.TeamPresetDict[ETeamId.none].cards[0], EPropId.enm_sea_crab_i, EPropId.ist_slotMachine, EPropId.npc_assistant };
        for (var i = 0; i < pages.Length; i++)
        {
            Assert.True(CampPanels.Press(panel.pickPanel.GetChild(i + 1).GetComponent<Button>()));
            _game.Step(30);
            Assert.Contains(rows[i], pages[i].Item1.GetComponentsInChildren<BuildPrepBtn>().Select(b => b.id));
            if (pages[i].Item1.Find("switch") is { } list) Assert.True(CampPanels.Press(list.GetComponentInChildren<Button>()));
            _game.Step(30);
            Assert.True(CampPanels.Press(pages[i].Item2.backBtn));
            _game.Step(30);
            Assert.True(panel.pickPanel.gameObject.activeInHierarchy && !pages[i].Item1.gameObject.activeInHierarchy);
        }
        Assert.Equal("Assistant", panel.npcPanel.Find("namePanel/name").GetComponent<Text>().text);
        Assert.Equal("Landmine", panel.cardPanel.Find("namePanel/name").GetComponent<Text>().text);
        Assert.Equal("Encounter 1", panel.installationPanel.Find("right/unlocks").GetChild(0).GetComponent<Text>().text);
        CampPlay.Close(_game, panel, panel.transform.Find("backBtn").GetComponent<Button>());
        CampPlay.Close(_game, CampPlay.Open(_game, "Library", () => panel), panel.transform.Find("backBtn").GetComponent<Button>());
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
