using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The train camp's panel lists the shared cards (the "no team" preset) first; the team switch shows the
/// war master's cards, whose warrior barracks takes no upgrade while its price in scrolls is lacking, then is trained a
/// level by holding the upgrade button; the arrows beside its detail page the enchants training unlocks. (In the last
/// collection: a trained warrior hits harder in later battles.)</summary>
[Collection("Game 9 camp past the prologue")]
public class TrainCampTests
{
    readonly Game _game;
    public TrainCampTests(Game game) => _game = game;

    BuildPrepBtn[] Cards(UITrainCampPanel panel) => panel.cardList.GetComponentsInChildren<BuildPrepBtn>();

    [Fact]
    public void TheWarriorBarracksIsTrainedALevelAtItsPriceInScrolls()
    {
        _game.ToCamp();
        var daily = Object.FindObjectOfType<UIDailyRewardPanel>(); // the check-in may pop up first
        if (daily) CampPanels.Press(daily.topBackBtn);
        var panel = CampPlay.Open(_game, "TrainCamp", () => UITrainCampPanel.instance);
        var errors = _game.Errors.Count;
        Assert.Equal(TeamManager.Instance.TeamPresetDict[ETeamId.none].cards, Cards(panel).Select(c => c.id));
        Assert.True(CampPanels.Press(panel.switchBgBtn));
        _game.Step(30);
        Assert.True(CampPanels.Press(panel.teamList.GetChild(0).GetComponent<Button>())); // the war master
        _game.Step(30);
        var warrior = Cards(panel).Single(c => c.id == EPropId.pi_assemblyWarrior_i);
        Assert.True(CampPanels.Press(warrior));
        _game.Step(10);
        var enchant = panel.rightDetailInfo.levelDescText; // the detail's arrows page the enchants training unlocks
        Assert.Equal("Buildings attack faster", enchant.text);
        Assert.True(CampPanels.Press(panel.layoutRightBtn));
        Assert.Equal("Buildings reach farther", enchant.text);
        Assert.True(CampPanels.Press(panel.layoutLeftBtn));
        Assert.Equal("Buildings attack faster", enchant.text);
        var level = SdkManager.Player.GetItem(EPropId.pi_assemblyWarrior_i).Level;
        var price = TeamManager.Instance.lvUpgradeCost[level].Single();
        Assert.Equal(EPropId.misc_scroll_s, price.id);
        Assert.True(CampPlay.Count(price.id) < price.num);
        Assert.False(panel.layoutBgBtn.interactable); // lacking the price

        var scroll = EnumDataTable.GetServerItem(price.id);
        for (var i = CampPlay.Count(price.id); i < price.num; i++) Assert.Equal("AddItem done", Proxima.ProximaConsole.Run($"AddItem {scroll.Tid}_{scroll.Key}"));
        Assert.True(CampPanels.Press(warrior));
        _game.Step(10);
        Assert.True(panel.layoutBgBtn.interactable);
        panel.layoutBgBtn.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null)); // held down until trained
        Assert.True(_game.Until(() => SdkManager.Player.GetItem(EPropId.pi_assemblyWarrior_i).Level == level + 1, 120));
        panel.layoutBgBtn.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));
        _game.Step(30);
        Assert.Equal(0, CampPlay.Count(price.id));
        Assert.Equal(level + 1, TeamManager.Instance.TeamInfoDict[ETeamId.warMaster].cardLvDict[EPropId.pi_assemblyWarrior_i].Value);
        CampPlay.Close(_game, panel, panel.transform.Find("backBtn").GetComponent<Button>());
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
