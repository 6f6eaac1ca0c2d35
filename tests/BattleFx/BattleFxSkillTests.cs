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

    // B13, B12, B17: the strike hits the crab (20 HP, 12 magic damage) and shocks it: a slow (×0.5) that halves its
    // speed for 2 s, then ends. The button refuses a second drag during the cooldown, which runs while the wave runs
    // (4 s); then a second strike kills the crab, which drops its coins (2): they land and are collected.
    [Fact]
    public void B13_ThunderDraggedOntoACrabHitsAndSlowsItCoolsDownAndItsKillDropsCoins()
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
        Assert.True(_game.Until(() => !skill.bCooldown, 300));
        Assert.True(Drag(crab.position));
        Assert.False(hp.IsAlive());
        Assert.True(_game.Until(() => Object.FindObjectsOfType<Item>().Length == 0, 180));  // landed and collected
        Assert.True(PlayerController.Instance.Coin.Value > coins);
        Assert.True(_game.Until(() => !skill.bCooldown, 300));           // the next battle starts with it ready
        Done();
    }

    // B19: before the second wave the level's wave selection offers two curses (UICurseSelectPanel, the game paused);
    // the one picked is added and acts on the wave's spawn (faster crabs, or sturdier ones), then the game goes on.
    [Fact]
    public void B19_ACurseChosenBeforeTheSecondWaveActsOnItsCrabs()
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

    // B12 weather: 20 s into the first level the sand storm sweeps over the map (SpawnStorm -> SandStorm.Fire); the
    // tower the player built is hit (5 magic damage) and worn by the storm's buff, which ends after its 3 s.
    [Fact]
    public void B12_TheSandStormWearsDownABuiltTower()
    {
        _game.ToBattle();
        _errors = _game.Errors.Count;
        _mode = GameManager.Instance.placingMode.Value;
        var land = LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0);
        var card = Object.FindObjectsOfType<BuildBtn>().First(b => b.gameObject.activeInHierarchy && b.interactable);
        var drag = new PointerEventData(EventSystem.current) { position = new Vector2(0, 100000) };   // out of the card bar
        card.OnBeginDrag(drag);
        card.OnDrag(drag);
        for (var f = 0; f <= 20; f++) { Touch(EasyTouch.EvtType.On_TouchDown, Vector3.Lerp(Vector3.zero, land.CenterPos, f / 20f)); _game.Step(); }
        _game.Step(20);
        Touch(EasyTouch.EvtType.On_TouchUp, land.CenterPos);
        card.OnEndDrag(drag);
        _game.Step(10);
        var tower = Assert.Single(BuildManager.Instance.PlacedBuildingsList).GetComponent<HPComponent>();
        var storm = Object.FindObjectOfType<SandStorm>(true);

        Assert.True(_game.Until(() => tower.HP < tower.ModedMaxHP, 60 * 30));
        Assert.True(storm.gameObject.activeInHierarchy);
        Assert.True(tower.ModedMaxHP - tower.HP >= 5);
        Assert.Contains(tower.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.basebf_sandStorm);
        Assert.True(_game.Until(() => !tower.GetComponent<BuffComponent>().InBuff.Any(b => b.id == EBuffId.basebf_sandStorm), 60 * 6));
        Done();
    }

    static void Touch(EasyTouch.EvtType evt, Vector3 world) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = Camera.main.WorldToScreenPoint(world) });

    SkillBtn Btn => _game.Find("SkillBtn").GetComponent<SkillBtn>();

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
    bool Drag(Vector3 at)
    {
        var skill = SkillManager.Instance.SkillList.Single();
        var before = SkillManager.Instance.skillUseCount.GetValueOrDefault(skill.id);
        var screen = (Vector2)Camera.main.WorldToScreenPoint(at);
        Btn.OnDrag(new PointerEventData(EventSystem.current) { position = screen });
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(3);
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(5);
        return SkillManager.Instance.skillUseCount.GetValueOrDefault(skill.id) > before;
    }
}
