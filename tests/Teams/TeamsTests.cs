using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A team besides the first reaches the player as the code grants items: a gift code typed in the settings brings the
// mist shadow's contract and two of its cards (the rewards pop-up shows them); the mission panel's team list then
// offers it, and the battle entered with it holds its skill, the fog cover, whose button casts it.
[Collection("Game")]
public class TeamsTests
{
    readonly Game _game;
    public TeamsTests(Game game) => _game = game;

    [Fact]
    public void AGiftedTeamIsChosenOnTheMissionPanelAndItsSkillIsCastInTheBattle()
    {
        var errors = _game.Errors.Count;
        var (team, assassin, sparrow) = (ETeamId.mistShadow.ToServer(1), EPropId.pi_assemblyAssassin_i.ToServer(1), EPropId.pi_assemblyRedSparrow_i.ToServer(1));
        _game.Server.GiftCodes["MISTSHADOW"] = string.Join(",", new[] { team, assassin, sparrow }.Select(i => $"{i.Tid}:{i.Key}:1"));
        EntranceTests.OtherSettings(_game);
        _game.Find("giftCodeInput").GetComponent<InputField>().text = "MISTSHADOW";
        Assert.True(_game.Press("giftCodeBtn"));
        Assert.True(_game.Until(() => SdkManager.Player.Exist(ETeamId.mistShadow) && SdkManager.Player.Exist(EPropId.pi_assemblyRedSparrow_i), 600));
        var display = UIManager.Instance.UIItemDisplayPanel;
        Assert.True(_game.Until(() => { display.ClosePanel(); return !display.bActive; }, 300));   // the rewards pop-up, tapped away
        var pause = Object.FindObjectOfType<UIPausePanel>();
        Assert.True(_game.Press("SettingBackBtn"));
        Assert.True(_game.Until(() => !pause.gameObject.activeSelf, 60));
        Assert.Contains(ETeamId.mistShadow, TeamManager.Instance.TeamInfoDict.Keys);

        CampPanels.ChooseMission(0, ETeamId.mistShadow);
        Assert.True(_game.Until(Scenes.BattleReady, 1500), "in the battle");
        Assert.Equal(new[] { ETeamId.mistShadow }, TeamManager.Instance.SelectedTeams);
        var fog = Assert.IsType<PlayerSkillAllBuff>(SkillManager.Instance.SkillList.Single());
        Assert.Equal(ESkillId.crs_foggyCover, fog.id);
        var button = UIManager.Instance.UISkillPanel.GetComponentInChildren<SkillBtn>();
        BattleHudHandTests.Tap(button.gameObject);
        _game.Step(2);
        Assert.True(fog.bActive && fog.bCooldown);
        Assert.Contains(HomeBaseController.Instance.transform, fog.AffectedDict.Keys);           // every building, the home base too
        Assert.False(button.interactable);

        _game.ToBattle();                                                                          // the first team chosen again
        Assert.Equal(ESkillId.ps_plsThunder, SkillManager.Instance.SkillList.Single().id);
        _game.ToCamp();
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
    }
}
