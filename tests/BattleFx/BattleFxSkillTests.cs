using System.Collections.Generic;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The battle's skills, buffs and coins through the host's battle: the first wave is started with its button, the
// team's skill button is dragged onto the first crab (SkillBtn.OnDrag -> the skill circle follows the finger ->
// lifted: PlayerController.FireSkill -> SkillCircle.FireSkill -> the strike's AttackProp hits what stands in range).
[Collection("Game 5 battle skills")]
public class BattleFxSkillTests
{
    readonly Game _game;
    public BattleFxSkillTests(Game game) => _game = game;

    // The strike hits the crab (12 magic damage) and shocks it: a slow (×0.5) that halves its speed for
    // 2 s, then ends. The button refuses a second drag during the cooldown, which runs while the wave runs (4 s); then
    // the strikes that follow kill the crab, which drops its coins: they land and are collected.
    [Fact]
    public void ThunderDraggedOntoACrabHitsAndSlowsItCoolsDownAndItsKillDropsCoins()
    {
        var crab = FirstCrab();
        var skill = Assert.IsType<PlayerSkillPlaceSkill>(SkillManager.Instance.SkillList.Single());
        var ai = crab.GetComponent<AIController>();
        var coins = PlayerController.Instance.Coin.Value;
        Assert.True(Drag(crab.position));
        Assert.True(skill.bActive && skill.bCooldown);
        var hp = crab.GetComponent<HPComponent>();
        Assert.Equal(hp.ModedMaxHP - 12, hp.HP, 3);
        Assert.Contains(crab.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.basebf_moveSpdMod && b.val == 0.5f);
        Assert.Equal(0.5f, ai.MoveSpeedMod, 3);
        Assert.False(Btn.interactable);
        Assert.False(Drag(crab.position));                               // refused during the cooldown

        _game.Step(125);                                                  // the shock ends after 2 s
        Assert.DoesNotContain(crab.GetComponent<BuffComponent>().InBuff, b => b.val == 0.5f);
        Assert.Equal(1f, ai.MoveSpeedMod, 3);
        for (var strike = 0; strike < 3 && hp.IsAlive(); strike++)          // struck again once it has cooled down, till it falls
        {
            Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && !skill.bCooldown, 300));
            Assert.True(Drag(crab.position));
        }
        Assert.False(hp.IsAlive());
        Assert.True(_game.Until(() => Object.FindObjectsOfType<Item>().Length == 0, 180));  // landed and collected
        Assert.True(PlayerController.Instance.Coin.Value > coins);
        Assert.True(_game.Until(() => !skill.bCooldown, 300));           // the next battle starts with it ready
        Done();
    }

    // Before the second wave the level's wave selection offers two curses (UICurseSelectPanel, the game paused);
    // the one picked is added and acts on the wave's spawn (faster crabs, or sturdier ones), then the game goes on.
    [Fact]
    public void ACurseChosenBeforeTheSecondWaveActsOnItsCrabs()
    {
        FirstCrab();
        BattleHudHandTests.Tap(Object.FindObjectsOfType<NextWaveBtn>().First(b => b.gameObject.activeInHierarchy).gameObject);
        _game.Step(10);
        var panel = UIManager.Instance.UICurseSelectPanel;
        Assert.True(panel.bActive);
        Assert.Equal(0f, Time.timeScale);
        var offers = panel.selectionContainer.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
        Assert.Equal(2, offers.Count);
        offers[0].GetChild(2).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();   // its pick button
        _game.Step(10);
        Assert.False(panel.bActive);
        var curse = Assert.Single(CurseManager.Instance.currentCurses);
        Assert.True(_game.Until(() => WaveManager.Instance.WaveEnemyDict.TryGetValue(2, out var l) && l.Count > 0, 900));
        var crab = WaveManager.Instance.WaveEnemyDict[2][0];
        if (curse.curseMods[0] is EnemySpdMod faster) Assert.Equal(faster.spdMod, crab.GetComponent<AIController>().MoveSpeedMod, 3);
        else Assert.Equal(crab.GetComponent<HPComponent>().MaxHP * 1.5f, crab.GetComponent<HPComponent>().ModedMaxHP, 3);
        Done();
    }

    // Land buff and weather: each land rising with a wave comes with a war banner on it (the level's enemy
    // installation, a land buff: LandBuffInstallation, its LandBuffDetector covering the land); the artillery built on
    // the first wave's land hits half as hard again, the arrow tower built on the land beside the home land does not.
    // 20 s into the level the sand storm sweeps over the map (SpawnStorm -> SandStorm.Fire) and hits both (5 magic
    // damage), wearing them with its buff, which ends after its 3 s. Tapped, the banner's window tells its buff (×1.5).
    [Fact]
    public void AWarBannerBuffsWhatIsBuiltOnItsLandAndTheSandStormWearsItDown()
    {
        _game.ToBattle();
        _errors = _game.Errors.Count;
        _mode = GameManager.Instance.placingMode.Value;
        var arrow = BattleFxPlay.Build(_game, EPropId.bd_arrowTower_i, LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0).CenterPos);
        BattleFxPlay.NextWave(_game);
        Assert.True(_game.Until(() => WaveManager.Instance.WaveCount >= 1, 600));
        var land = LandManager.Instance.posLandDict.Values.Single(l => l.spawnWave == 1);
        Assert.Single(Object.FindObjectsOfType<LandBuffInstallation>(), b => b.GetComponent<Building>().OnLand == land);
        var artillery = new[] { new Vector3(-2, 2), new Vector3(2, -2), new Vector3(2, 2), new Vector3(-2, -2) }   // a corner free of the crabs' way
            .Select(corner => BattleFxPlay.Build(_game, EPropId.bd_artillery_i, land.CenterPos + corner)).First(built => built);
        _game.Step(5);
        Assert.Equal(1.5f, artillery.GetComponent<AIController>().AtkScale, 3);
        Assert.Contains(artillery.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.basebf_atkMod);
        Assert.Equal(1f, arrow.GetComponent<AIController>().AtkScale, 3);

        var storm = Object.FindObjectOfType<SandStorm>(true);
        var towers = new[] { arrow, artillery }.Select(t => t.GetComponent<HPComponent>()).ToList();
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && towers.All(t => t.HP < t.ModedMaxHP), 60 * 30));
        Assert.True(storm.gameObject.activeInHierarchy);
        foreach (var tower in towers)
        {
            Assert.True(tower.ModedMaxHP - tower.HP >= 5);
            Assert.Contains(tower.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.basebf_sandStorm);
        }
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && !towers.Any(t => t.GetComponent<BuffComponent>().InBuff.Any(b => b.id == EBuffId.basebf_sandStorm)), 60 * 6),
            string.Join(";", towers.SelectMany(t => t.GetComponent<BuffComponent>().InBuff.Select(b => $"{t.name} {b.id} {b.duration}"))));
        Assert.Equal(1.5f, artillery.GetComponent<AIController>().AtkScale, 3);   // the banner's stays

        var banner = Object.FindObjectsOfType<LandBuffInstallation>().Single(b => b.GetComponent<Building>().OnLand == land);
        BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchStart, banner.transform.position);   // tapped, its window tells its buff
        _game.Step(2);
        BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchUp, banner.transform.position);
        var window = UIManager.Instance.UIInteractiveWindowPanel;
        Assert.True(_game.Until(() => window.bActive, 60));
        var row = window.transform.GetChild(2).GetChild(0);
        Assert.Contains("1.5", row.GetChild(2).GetChild(1).GetComponent<UnityEngine.UI.Text>().text);
        row.GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !window.bActive, 300));
        Done();
    }

    // The other skills, each its own class, given in the battle by the debug console's AddSkill (as a team
    // preset or a tower would): each gets its button on the skill bar. The fire column dragged onto a crab strikes it (8
    // magic damage) and sets it burning; the war master's tapped skill makes an arrow tower built shoot faster for its
    // 5 s and cools down (a second tap is refused), then the buff ends.
    [Fact]
    public void TheOtherSkillsGetTheirButtonsAndAreCast()
    {
        var crab = FirstCrab();
        foreach (var id in new[] { ESkillId.ps_plsFireColumn, ESkillId.crs_increaseSpdRange })
            Assert.Equal("AddSkill done", Proxima.ProximaConsole.Run("AddSkill " + id));
        _game.Step(5);
        Assert.All(System.Enum.GetValues<ESkillId>().Skip(1), id => Assert.NotNull(SkillManager.Instance.GetSkillById(id)));   // each id the code names has its skill
        var skills = SkillManager.Instance.SkillList;
        Assert.Equal(new[] { typeof(PlayerSkillPlaceSkill), typeof(PlayerSkillPlaceSkill), typeof(PlayerSkillAllBuff) }, skills.Select(s => s.GetType()));
        Assert.Equal(3, UIManager.Instance.UISkillPanel.GetComponentsInChildren<SkillBtn>().Length);

        var hp = crab.GetComponent<HPComponent>();
        var before = hp.HP;
        Assert.True(Drag(crab.position, 1));
        Assert.True(hp.HP <= before - 8);
        Assert.Contains(crab.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.dbf_burn);

        var tower = BattleFxPlay.Build(_game, EPropId.bd_arrowTower_i, LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0).CenterPos);
        var faster = skills[2];
        BattleHudHandTests.Tap(Button(2).gameObject);
        _game.Step(2);
        Assert.True(faster.bActive && faster.bCooldown);
        Assert.Single(tower.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.bdgbf_atkSpd);
        BattleHudHandTests.Tap(Button(2).gameObject);                      // refused during the cooldown
        _game.Step(2);
        Assert.Single(tower.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.bdgbf_atkSpd);
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && !faster.bActive, 60 * 40), $"{faster.lastUseTime} {faster.bCooldown} {WaveManager.Instance.WaveCount} {WaveManager.Instance.breaking} {Time.timeScale}");   // 5 s of a wave
        Assert.DoesNotContain(tower.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.bdgbf_atkSpd);
        Done();
    }

    SkillBtn Btn => Button(0);

    static SkillBtn Button(int index) => UIManager.Instance.UISkillPanel.transform.GetChild(index).GetComponentInChildren<SkillBtn>();

    /// <summary>A fresh battle in drag-to-place mode, its first wave started, the first crab come into view.</summary>
    Transform FirstCrab()
    {
        _game.ToBattle();
        _errors = _game.Errors.Count;
        _mode = GameManager.Instance.placingMode.Value;
        GameManager.Instance.placingMode.Value = 1;                      // the settings' "drag to place"
        BattleHudHandTests.Tap(Object.FindObjectsOfType<NextWaveBtn>().First().gameObject);
        Assert.True(_game.Until(() => WaveManager.Instance.WaveEnemyDict.TryGetValue(1, out var l) && l.Count > 0, 600));
        var crab = WaveManager.Instance.WaveEnemyDict[1][0];
        Assert.True(_game.Until(() => Mathf.Abs(crab.position.x) < 6.5f && Mathf.Abs(crab.position.y) < 3.5f, 900)); // in view, clear of the skill bar
        return crab;
    }

    int _mode, _errors;

    void Done()
    {
        GameManager.Instance.placingMode.Value = _mode;
        // This test's errors (a leak's heart flash, HomeBaseController.cs:279, looks for the heart text where the map
        // panel holds none yet: the HUD's and the level's, not these jobs').
        var errors = _game.Errors.Skip(_errors).Where(e => !e.Contains("HomeBaseController.OnTriggerStay2D")).ToList();
        Assert.True(errors.Count == 0, string.Join("\n", errors));
        _game.ToCamp();
    }

    /// <summary>Drags the skill button out to world point at and lifts the finger there; true when the skill was cast.</summary>
    bool Drag(Vector3 at, int index = 0)
    {
        var skill = SkillManager.Instance.SkillList[index];
        var before = SkillManager.Instance.skillUseCount.GetValueOrDefault(skill.id);
        var screen = (Vector2)Camera.main.WorldToScreenPoint(at);
        Button(index).OnDrag(new PointerEventData(EventSystem.current) { position = screen });
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(3);
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(5);
        return SkillManager.Instance.skillUseCount.GetValueOrDefault(skill.id) > before;
    }
}
