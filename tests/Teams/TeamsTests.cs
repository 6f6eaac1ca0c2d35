using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Teams besides the first reach the player as the code grants items: a gift code typed in the settings brings the
// contracts of the mist shadow, the eagle eyes and the death squad, and two cards of each (the
// rewards pop-up shows them); the mission panel's team list then offers each, and the battle entered with
// it holds its skill: the fog cover and the longer reach, tapped, land on every building; the suicide, dragged onto
// the barracks' warriors, fells them.
[Collection("Game")]
public class TeamsTests
{
    readonly Game _game;
    public TeamsTests(Game game) => _game = game;

    [Fact]
    public void GiftedTeamsAreChosenOnTheMissionPanelAndTheirSkillsAreCastInTheBattle()
    {
        var errors = _game.Errors.Count;
        var teams = new[] { ETeamId.mistShadow, ETeamId.eagleEyes, ETeamId.deathSquad };
        var cards = teams.SelectMany(t => TeamManager.Instance.TeamPresetDict[t].cards.Take(2)).ToList();   // a deal needs two held
        var gifts = teams.Select(t => t.ToServer(1)).Concat(cards.Select(c => c.ToServer(1)));
        _game.Server.GiftCodes["TEAMS"] = string.Join(",", gifts.Select(i => $"{i.Tid}:{i.Key}:1"));
        EntranceTests.OtherSettings(_game);
        _game.Find("giftCodeInput").GetComponent<InputField>().text = "TEAMS";
        Assert.True(_game.Press("giftCodeBtn"));
        Assert.True(_game.Until(() => teams.All(t => SdkManager.Player.Exist(t)) && cards.All(c => SdkManager.Player.Exist(c)), 600));
        var display = UIManager.Instance.UIItemDisplayPanel;
        Assert.True(_game.Until(() => { display.ClosePanel(); return !display.bActive; }, 300));   // the rewards pop-up, tapped away
        var pause = Object.FindObjectOfType<UIPausePanel>();
        Assert.True(_game.Press("SettingBackBtn"));
        Assert.True(_game.Until(() => !pause.gameObject.activeSelf, 60));
        Assert.All(teams, t => Assert.Contains(t, TeamManager.Instance.TeamInfoDict.Keys));

        try
        {
            foreach (var id in teams)
            {
                CampPanels.ChooseMission(0, id);
                Assert.True(_game.Until(Scenes.BattleReady, 1500), $"in the battle with {id}");
                Assert.Equal(new[] { id }, TeamManager.Instance.SelectedTeams);
                var skill = SkillManager.Instance.SkillList.Single();
                Assert.Equal(TeamManager.Instance.TeamPresetDict[id].skill, skill.id);
                var button = UIManager.Instance.UISkillPanel.GetComponentInChildren<SkillBtn>();
                if (skill is PlayerSkillAllBuff all)
                {
                    BattleHudHandTests.Tap(button.gameObject);
                    _game.Step(2);
                    Assert.Contains(HomeBaseController.Instance.transform, all.AffectedDict.Keys);   // every building, the home base too
                }
                else
                {
                    var warrior = BattleFxPlay.Build(_game, BattleLevel.Barracks, LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0).CenterPos).GetComponent<CraftBarrack>().containServants[0];
                    var ai = warrior.GetComponent<AIController>();
                    Assert.True(_game.Until(() => Vector2.Distance(warrior.transform.position, ai.GetRallyPoint()) < 0.6f), "the warrior rallied");
                    Drag(button, warrior.transform.position);
                    Assert.True(_game.Until(() => !warrior.gameObject.activeSelf, 60), "the warrior fell");
                }
                Assert.True(skill.bCooldown && SkillManager.Instance.skillUseCount[skill.id] == 1, $"{id} cast");
                _game.ToCamp();
            }

            _game.ToBattle();                                                                      // the first team chosen again
            Assert.Equal(ESkillId.ps_plsThunder, SkillManager.Instance.SkillList.Single().id);
        }
        finally { _game.ToCamp(); }
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
    }

    /// <summary>Drags the skill's button out onto world point at, a finger moving there and lifted.</summary>
    internal void Drag(SkillBtn button, Vector3 at)
    {
        button.OnDrag(new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(at) });
        for (var f = 0; f <= 10; f++) { BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchDown, at); _game.Step(); }
        BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchUp, at);
        _game.Step(10);
    }
}
