using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Teams besides the first reach the player as the code grants items: a gift code typed in the settings brings the
// contracts of the mist shadow, the eagle eyes, the death squad, the magician, the trick master, the light army and
// the dove team, and two cards of each (the rewards pop-up shows them); the mission panel's team list then offers
// each, and the battle entered with it holds its skill: the fog cover and the longer reach, tapped, land on every
// building; the star drop, dragged onto the first crab, strikes it; the trap drawer, tapped, deals a single-use trap
// card (once the program holds its traps' props); the suicide, dragged onto the barracks' warriors, fells them; the
// reinforcement shields them and duplicates one; the recovery, tapped, revives a fallen one and heals a hurt one.
[Collection("Game")]
public class TeamsTests
{
    readonly Game _game;
    public TeamsTests(Game game) => _game = game;

    [Fact]
    public void GiftedTeamsAreChosenOnTheMissionPanelAndTheirSkillsAreCastInTheBattle()
    {
        var errors = _game.Errors.Count;
        var teams = new[] { ETeamId.mistShadow, ETeamId.eagleEyes, ETeamId.deathSquad, ETeamId.magician, ETeamId.trickMaster, ETeamId.lightArmy, ETeamId.doveTeam };
        Gift(_game, "TEAMS", teams);

        try
        {
            foreach (var id in teams)
            {
                CampPanels.ChooseMission(1, id);
                BattleTests.TakeDeal(_game);
                Assert.Equal(new[] { id }, TeamManager.Instance.SelectedTeams);
                var skill = SkillManager.Instance.SkillList.Single();
                Assert.Equal(TeamManager.Instance.TeamPresetDict[id].skill, skill.id);
                var button = UIManager.Instance.UISkillPanel.GetComponentInChildren<SkillBtn>();
                switch (skill)
                {
                    case PlayerSkillAllBuff all:
                        BattleHudHandTests.Tap(button.gameObject);
                        _game.Step(2);
                        Assert.Contains(HomeBaseController.Instance.transform, all.AffectedDict.Keys);   // every building, the home base too
                        break;
                    case PlayerSkillStarDrop:
                        BattleFxPlay.NextWave(_game);
                        Assert.True(_game.Until(() => WaveManager.Instance.WaveEnemyDict.TryGetValue(1, out var l) && l.Count > 0, 600));
                        var crab = WaveManager.Instance.WaveEnemyDict[1][0].GetComponent<HPComponent>();
                        Assert.True(_game.Until(() => Mathf.Abs(crab.transform.position.x) < 6.5f && Mathf.Abs(crab.transform.position.y) < 3.5f, 900));   // in view
                        var before = crab.HP;
                        Drag(button, crab.transform.position);
                        Assert.True(crab.HP <= before - 20 || !crab.IsAlive(), $"the crab struck: {before} -> {crab.HP}");
                        break;
                    case PlayerSkillTrapDrawer drawer:
                        if (!drawer.pssbleTraps.All(t => PropManager.GetProp(t))) { _game.ToCamp(); continue; }   // its traps not yet in the program
                        BattleHudHandTests.Tap(button.gameObject);
                        _game.Step(2);
                        Assert.Contains(BuildManager.Instance.InHandCards, c => c.bSingleUse && drawer.pssbleTraps.Contains(c.id));
                        break;
                    default:                                                                           // the barracks' skills
                        var barracks = BattleFxPlay.Build(_game, BuildManager.Instance.InHandCards.First(c => c.id.ToString().StartsWith("pi_assembly")).id, LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0).CenterPos).GetComponent<CraftBarrack>();
                        var (warrior, other) = (barracks.containServants[0], barracks.containServants[1]);
                        var ai = warrior.GetComponent<AIController>();
                        Assert.True(_game.Until(() => Vector2.Distance(warrior.transform.position, ai.GetRallyPoint()) < 0.6f), "the warrior rallied");
                        if (skill is PlayerSkillAllRevive)
                        {
                            var hp = warrior.GetComponent<HPComponent>();
                            foreach (var (sv, damage) in new[] { (warrior, 10), (other, 1000) })
                                sv.GetComponent<HPComponent>().GetDamage(new FHitInfo { atkParam = new FAtkParam(0) { Damage = damage }, sender = HomeBaseController.Instance.transform, reciever = sv.transform });
                            Assert.True(_game.Until(() => !other.gameObject.activeSelf, 60) && hp.HP < hp.ModedMaxHP, "one fell, one hurt");
                            BattleHudHandTests.Tap(button.gameObject);
                            Assert.True(_game.Until(() => other.gameObject.activeSelf, 10) && hp.HP == hp.ModedMaxHP, "revived and healed");
                            break;
                        }
                        Drag(button, warrior.transform.position);
                        if (skill is PlayerSkillSuicide) Assert.True(_game.Until(() => !warrior.gameObject.activeSelf, 60), "the warrior fell");
                        else
                        {
                            Assert.True(_game.Until(() => barracks.containServants.Any(s => s.isDuplication), 60), "a warrior duplicated");
                            Assert.Contains(warrior.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.basebf_addShield);
                        }
                        break;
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

    // Another team's card and skill tell what they are: in a battle with the mist shadow, its assassins' barracks taken
    // from the card giver and its fog cover, long-pressed, show their names and infos (DetailViewAssets maps their icons).
    [Fact]
    public void AnotherTeamsCardAndSkillShowTheirNamesAndInfosOnALongPress()
    {
        var errors = _game.Errors.Count;
        Gift(_game, "MIST", new[] { ETeamId.mistShadow });
        try
        {
            CampPanels.ChooseMission(1, ETeamId.mistShadow);
            BattleTests.TakeDeal(_game);
            CardsTests.PressNextWave();
            Assert.True(_game.Until(() => !CardsTests.PickCurse() && Object.FindObjectOfType<CardGiving>()), "the card giver came with the first wave's land");
            new CardsTests(_game).Take(Object.FindObjectOfType<CardGiving>(), EPropId.pi_assemblyAssassin_i);
            var detail = new BattleHudDetailTests(_game);
            foreach (var (target, name, info) in new[] {
                (CardsTests.CardButton(EPropId.pi_assemblyAssassin_i).gameObject, "Assassins' barracks", "Keeps two assassins"),
                (UIManager.Instance.UISkillPanel.GetComponentInChildren<SkillBtn>().gameObject, "Fog cover", "Hides every building") })
            {
                detail.Press(target, 40);
                Assert.True(DetailController.IsShowDetail());
                var view = DetailController.instance.detailViews[0];
                Assert.Equal(name, view.layoutTitleTxt.text);
                Assert.StartsWith(info, view.layoutInfoTxt.text);
                detail.Lift(target);
            }
        }
        finally { _game.ToCamp(); }
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
    }

    // A battle with the magician chosen (mailed alone by the operator: the server table's TeamProp brings its cards;
    // chosen for the second encounter) deals the magician's cards as the code deals them (three picks of two), not the
    // war masters'.
    [Fact]
    public void AChosenTeamsCardsAreDealtInItsBattle()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        var cards = TeamManager.Instance.TeamPresetDict[ETeamId.magician].cards;
        var team = ETeamId.magician.ToServer(1);
        BattleTests.ClaimMail(_game, "Magician", ETeamId.magician, ($"{team.Tid}_{team.Key}", 1L));
        try
        {
            CampPanels.ChooseMission(1, ETeamId.magician);
            BattleTests.TakeDeal(_game);
            Assert.Equal(3, BuildManager.Instance.InHandCards.Count);
            Assert.All(BuildManager.Instance.InHandCards, c => Assert.Contains(c.id, cards));
        }
        finally { _game.ToCamp(); }
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
    }

    /// <summary>Gives the teams' contracts and two cards of each (a deal needs two held) by a gift code typed in the
    /// settings, the rewards pop-up tapped away and the settings closed.</summary>
    internal static void Gift(Game game, string code, ETeamId[] teams)
    {
        var cards = teams.SelectMany(t => TeamManager.Instance.TeamPresetDict[t].cards.Take(2)).ToList();
        var gifts = teams.Select(t => t.ToServer(1)).Concat(cards.Select(c => c.ToServer(1)));
        game.Server.GiftCodes[code] = string.Join(",", gifts.Select(i => $"{i.Tid}:{i.Key}:1"));
        EntranceTests.OtherSettings(game);
        game.Find("giftCodeInput").GetComponent<InputField>().text = code;
        Assert.True(game.Press("giftCodeBtn"));
        Assert.True(game.Until(() => teams.All(t => SdkManager.Player.Exist(t)) && cards.All(c => SdkManager.Player.Exist(c)), 600));
        var display = UIManager.Instance.UIItemDisplayPanel;
        Assert.True(game.Until(() => { display.ClosePanel(); return !display.bActive; }, 300));   // the rewards pop-up, tapped away
        var pause = Object.FindObjectOfType<UIPausePanel>();
        Assert.True(game.Press("SettingBackBtn"));
        Assert.True(game.Until(() => !pause.gameObject.activeSelf, 60));
        Assert.All(teams, t => Assert.Contains(t, TeamManager.Instance.TeamInfoDict.Keys));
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
