using System.Linq;
using Xunit;

/// <summary>M32, M14: the mission hub's panel lists the first story's encounters and the team; taps choose and start one.</summary>
[Collection("Game 2 camp")]
public class MissionPanelTests
{
    readonly Game _game;
    public MissionPanelTests(Game game) => _game = game;

    [Fact]
    public void TheHubOpensTheStoryAndItsBackButtonClosesIt()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        CampPanels.Tap(_game.Find("MissionHub"));
        _game.Step(30);
        var panel = UIMissionPanel.instance;
        Assert.True(panel.bActive);
        var missions = panel.advanceOptionsList.GetComponentsInChildren<AdvanceOption>().Select(o => o.nameMaskNameTxt.text);
        Assert.Equal(new[] { "Encounter 0", "Encounter 1", "Encounter 2", "Encounter 3" }, missions);
        Assert.Single(panel.mainPanelTeamList.GetComponentsInChildren<MissionTeamContainer>());
        Assert.True(CampPanels.Press(panel.backBtn));
        _game.Step(30);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Empty(_game.Errors.Skip(errors));
    }

    [Fact]
    public void TappingAnEncounterAndATeamStartsItsBattle()
    {
        _game.ToBattle();
        Assert.Equal(0, AdvanceManager.Instance.selectedEncounterAdvance.Value);
        Assert.Equal(new[] { ETeamId.warMaster }, TeamManager.Instance.SelectedTeams);
        _game.ToCamp();
    }
}
