using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>After a battle that met the card giver and the war banner (encounter 1's first wave, then given up),
/// the library opens the encyclopedia; each of its pages opens from the pick page with its rows (the shared cards, the
/// sea's crab, the installations by their names, the camp's assistant), shows its team or stage list, and its top bar
/// goes back to the pick page; the library opens again. The research house's installations page lists the met ones,
/// the card giver on the page of all stages, the war banner on the sea's, each with what it does.</summary>
[Collection("Game 2 camp")]
public class LibraryTests
{
    readonly Game _game;
    public LibraryTests(Game game) => _game = game;

    [Fact]
    public void AfterABattleEachPageOpensWithItsRowsAndGoesBack()
    {
        _game.ToBattle();
        BattleFxPlay.NextWave(_game);
        var met = CraftManager.Instance.InstallationDatasDict;
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && met[EPropId.ist_cardGiving].bUnlock && met[EPropId.ist_landBuff_incDmg].bUnlock, 60 * 30));
        _game.ToCamp();
        var panel = CampPlay.Open(_game, "Library", () => Object.FindObjectOfType<UIEncyclopediaPanel>());
        var errors = _game.Errors.Count;
        Assert.Equal("Enemies", panel.pickPanel.GetChild(2).GetComponentInChildren<Text>().text); // the pick page's buttons read their terms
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
        Assert.Equal("Encounter 2", panel.installationPanel.Find("right/unlocks").GetChild(0).GetComponent<Text>().text);
        Assert.Equal("War banner", panel.installationPanel.Find("namePanel/name").GetComponent<Text>().text); // the sea's, picked last
        CampPlay.Close(_game, panel, panel.transform.Find("backBtn").GetComponent<Button>());
        CampPlay.Close(_game, CampPlay.Open(_game, "Library", () => panel), panel.transform.Find("backBtn").GetComponent<Button>());

        var research = CampPlay.Open(_game, "ResearchHouse", () => UIResearchPanel.instance);
        (string, string)[] Installations() => Enumerable.Range(0, research.list.childCount).Select(research.list.GetChild).Where(r => r.gameObject.activeSelf)
            .Select(r => (r.Find("name").GetComponent<Text>().text, r.Find("infoParent/info").GetComponent<Text>().text)).ToArray(); // its name and what it does
        Assert.True(CampPanels.Press(research.pageSelectTf.GetChild(1).GetComponent<Button>()));
        _game.Step(30);
        Assert.Contains(("Card giver", "Gives one of its cards for the hand on a tap"), Installations());
        research.stageDropDown.value = 1; // the sea
        _game.Step(30);
        Assert.Contains(("War banner", "The buildings on its land hit harder"), Installations());
        CampPlay.Close(_game, research, research.transform.Find("backBtn").GetComponent<Button>());
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
