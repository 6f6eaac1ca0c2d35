using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Lv = HomeBaseController.HomeBaseLevel;

// B15 home base: an enemy touching the landed base (HomeBaseController.OnTriggerStay2D) costs hearts, is recorded as
// leaked and goes back to the pool; at 0 hearts the base revives while revives are left; cleared waves give hearts
// back (capped); a base whose shield level is broken (HP 0) steps down and is repaired after RepairPerWave waves.
// B16 lose: the last heart lost with no revives left offers a revival (dialog, battle paused); declining it runs
// SceneManagerTowerDefense.GameOver(false): level over, mission failed once, the base stops taking enemies.
[Collection("Engine")]
public class BattleBHomeBaseTests
{
    const int EnemyLayer = 9;

    [Fact]
    public void LeakingEnemiesCostHeartsThenTheBaseRevivesAndRecoversAHeart()
    {
        var hb = Base(out var gm, out var wm, new() { [Lv.lv1] = Level(Lv.none, Lv.none) });
        Assert.True(hb.col.enabled);                               // landed once the map was up
        var enemy = EnemyPrefab();
        var a = gm.Spawn(enemy, Vector3.zero);
        Engine.Step(6);
        Assert.Equal(1, hb.Heart);
        Assert.Single(hb.LeakEnemy);
        Assert.False(a.gameObject.activeInHierarchy);               // the leaked enemy goes back to the pool

        gm.Spawn(enemy, Vector3.zero);                             // the last heart: the base revives with 2
        Engine.Step(3);
        Assert.Equal(2, hb.Heart);
        Assert.Equal(2, hb.LeakEnemy.Count);
        Assert.False(hb.col.enabled);                              // enemies are rewound before it takes hits again
        Assert.False(gm.SceneManager_TD.bGameOver);

        hb.Heart = 1;
        wm.OnClearEnemyOfWave(1);                                  // a cleared wave gives a heart back, up to the max
        wm.OnClearEnemyOfWave(2);
        Assert.Equal(2, hb.Heart);
    }

    [Fact]
    public void ABrokenShieldLevelStepsDownAndIsRepairedAfterItsWaves()
    {
        var hb = Base(out _, out var wm, new() { [Lv.lv2] = Level(Lv.lv2_break, Lv.none), [Lv.lv2_break] = Level(Lv.none, Lv.lv2) }, Lv.lv2);
        hb.RepairPerWave = 2;
        wm.WaveCount = 3;
        var hit = BattleBFixture.Hit(500, hb.transform);
        hit.sender = new GameObject("attacker").transform;
        hb.HpComp.GetDamage(hit);
        Assert.Equal(Lv.lv2_break, hb.CurrentLevel);
        Assert.True(hb.BBroken);
        Assert.Equal(3, hb.BrokenWave);

        wm.OnClearEnemyOfWave(4);
        Assert.Equal(Lv.lv2_break, hb.CurrentLevel);
        wm.OnClearEnemyOfWave(5);
        Assert.Equal(Lv.lv2, hb.CurrentLevel);
        Assert.Equal(hb.HpComp.ModedMaxHP, hb.HpComp.HP);
    }

    [Fact]
    public void LosingTheLastHeartWithNoRevivesLeftOffersARevivalAndCancellingLosesTheLevel()
    {
        var hb = Base(out var gm, out _, new() { [Lv.lv1] = Level(Lv.none, Lv.none) });
        gm.homebaseReviveCount.Value = 0;
        new GameObject("BuildManager").AddComponent<BuildManager>();
        var mm = new GameObject("MissionManager").AddComponent<MissionManager>();
        new GameObject("TeamManager").AddComponent<TeamManager>();
        new GameObject("SkillManager").AddComponent<SkillManager>();
        BattleBFixture.Buffs();
        var level = gm.SceneManager_TD;
        level.thisAdvance = 5;                                   // past the free-revive advances: the offer is an ad
        mm.AvailMissionList.Clear();
        mm.AvailMissionList.Add(level.currentMission);
        DialogPrefab();
        hb.Heart = 1;

        gm.Spawn(EnemyPrefab(), Vector3.zero);
        Engine.Step(3);
        Assert.Equal(0, hb.Heart);
        var dialog = Object.FindObjectOfType<DialogView>();
        Assert.True(dialog.bActive);
        Assert.Equal(0f, Time.timeScale);                          // the battle waits for the answer
        Assert.False(level.bGameOver);

        dialog.layoutCancelBtn.onClick.Invoke();
        Engine.Step(2);
        Assert.True(level.bGameOver);
        Assert.False(level.currentMission.bPassed);
        Assert.Equal(1, level.currentMission.failCount);
        Assert.False(hb.col.enabled);
    }

    static void DialogPrefab()
    {
        var root = Engine.Prefab("DialogView");
        T Part<T>(string name) where T : Component => Child(root, name).AddComponent<T>();
        var view = root.AddComponent<DialogView>();
        (view.bgBtn, view.topTitleTxt, view.titleCloseBtn, view.bottomInfoTxt) = (Part<Button>("bg"), Part<Text>("title"), Part<Button>("close"), Part<Text>("info"));
        (view.layoutConfirmBtn, view.confirmText, view.layoutCancelBtn, view.cancelText) = (Part<Button>("confirm"), Part<Text>("confirmText"), Part<Button>("cancel"), Part<Text>("cancelText"));
        Engine.RegisterAsset("Assets/Prefabs/UI/Component/DialogView.prefab", root);
    }

    static HomeBaseController.HomeBaseLevelSetting Level(Lv down, Lv repair) =>
        new() { ColSize = Vector2.one * 2, LvDowngradeTo = down, LvRepairTo = repair };

    // The base as the level holds it, with the UI it reaches: hit indicator, repair bar, heart counter, "-N" text.
    static HomeBaseController Base(out GameManager gm, out WaveManager wm, System.Collections.Generic.Dictionary<Lv, HomeBaseController.HomeBaseLevelSetting> levels, Lv start = Lv.lv1)
    {
        gm = BattleBFixture.Managers();
        BattleBFixture.LocalPlayer();
        gm.EnemyLayers = 1 << EnemyLayer;
        gm.homebaseReviveCount = new("homebaseReviveCount") { Value = 1 };
        gm.homebaseReviveHeart = new("homebaseReviveHeart") { Value = 2 };
        gm.homebaseReviveRewindTime = new("homebaseReviveRewindTime") { Value = 3 };
        gm.homebaseRcvHeartPsblty = new("homebaseRcvHeartPsblty") { Value = 1 };
        new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        new GameObject("TerrainGridSystem").AddComponent<TGS.TerrainGridSystem>();
        new GameObject("LandManager").AddComponent<LandManager>().initCompleted = true;
        wm = new GameObject("WaveManager").AddComponent<WaveManager>();
        BattleBFixture.Battle().currentMission = new FMission();
        var um = UIManager.Instance;
        um.WorldUICanvas = (RectTransform)new GameObject("WorldCanvas", typeof(RectTransform), typeof(Canvas)).transform;
        var indicator = Engine.Prefab("UIHomebaseHitIndicator");
        indicator.AddComponent<RectTransform>();
        um.UIHomebaseHitIndicatorPrefab = indicator.AddComponent<UIHomebaseHitIndicator>();
        var progress = Engine.Prefab("UICraftProgress");
        progress.AddComponent<RectTransform>();
        Child(progress, "DetailText").AddComponent<Text>();
        Child(progress, "Bar").AddComponent<Image>();
        Child(progress, "Image").AddComponent<Image>();
        um.UICraftProgressPrefab = progress.AddComponent<UICraftProgress>();
        var map = new GameObject("UIMapPanel", typeof(RectTransform));
        Child(Child(map, "Top"), "Heart").AddComponent<HeartText>().text = new GameObject("n").AddComponent<Text>();
        um.UIMapPanel = map.AddComponent<UIMapPanel>();
        var fx = Engine.Prefab("decHeartFx");
        fx.AddComponent<RectTransform>();
        fx.AddComponent<CanvasGroup>();
        Child(fx, "Text").AddComponent<Text>();

        var home = BattleBFixture.Prefab("HomeBase");
        home.AddComponent<BoxCollider2D>();
        Child(home, "Skin");
        Child(home, "Ground").AddComponent<SpriteRenderer>();
        var hp = home.AddComponent<HPComponent>();
        hp.MaxHP = 100;
        hp.bHideSlider = true;
        var hb = home.AddComponent<HomeBaseController>();
        hb.decHeartFx = fx;
        hb.MaxHeart = hb.Heart = 2;
        hb.LvSettingDict = levels;
        hb.CurrentLevel = start;
        home.SetActive(true);
        Engine.Step(3);                                          // Start, then the landing once the map is up
        return hb;
    }

    static GameObject EnemyPrefab()
    {
        var go = Engine.Prefab("enemy");
        go.layer = EnemyLayer;
        go.AddComponent<Rigidbody2D>();
        var c = go.AddComponent<BoxCollider2D>();
        c.size = Vector2.one;
        c.isTrigger = true;
        go.AddComponent<Prop>();
        var hp = go.AddComponent<HPComponent>();
        hp.MaxHP = 10;
        hp.bHideSlider = true;
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
