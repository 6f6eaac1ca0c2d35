using UnityEngine.SceneManagement;
using Xunit;

// Start (and the title screen): the boot object runs the game's own chain as the host does it — AssetsLoader,
// PatchManager, title, entrance (language, version check, announcements, consent, sign-in against the server
// stand-in, cloud load, persistent managers), Start pressed, ChangeScene — to the camp, with no error logged.
// Then the camp's mission panel confirms encounter 1 (the first plain battle) with the first team, and ChangeScene carries the player
// into its battle: mission, team, deck (hand dealt) and skill set up, no error logged.
[Collection("Game 1 start")]
public class BootTests
{
    readonly Game _game;
    public BootTests(Game game) => _game = game;

    [Fact]
    public void BootObjectReachesTheCampThenAMissionChosenThereEntersItsBattle()
    {
        Assert.NotNull(SdkManager.userState?.User);                       // signed in against the stand-in
        Assert.IsType<SceneManagerCamp>(GameManager.Instance.SceneManager_CMP);
        Assert.True(LandManager.Instance.initCompleted);
        Assert.False(GameManager.Instance.loading);
        Assert.Equal("camp_default", SceneManager.GetActiveScene().name);
        _game.NoNewErrors();

        // From the camp into encounter 1's battle through the mission panel's confirm.
        Scenes.ChooseFirstMission();
        BattleTests.TakeDeal(_game);
        _game.NoNewErrors();
        var battle = Assert.IsType<SceneManagerTowerDefense>(GameManager.Instance.SceneManager_TD);
        Assert.Equal("sea_td", SceneManager.GetActiveScene().name);
        Assert.Equal(1, battle.currentMission.advance);
        Assert.Equal(new[] { ETeamId.warMaster }, TeamManager.Instance.SelectedTeams);
        Assert.All(BuildManager.Instance.InHandCards, c => Assert.Contains(c.id, Scenes.FirstTeamCards)); // dealt from the team's cards
        Assert.Contains(SkillManager.Instance.SkillList, s => s.id == ESkillId.ps_plsThunder);

        // and back to the camp by the pause panel's give-up.
        _game.ToCamp();
        _game.NoNewErrors();
        Assert.Equal("camp_default", SceneManager.GetActiveScene().name);
    }
}
