using UnityEngine;
using UnityEngine.UI;
using Xunit;

// B15 home base: an enemy touching the base (HomeBaseController.OnTriggerStay2D) costs hearts, is recorded as leaked
// and removed; at 0 hearts the base revives while revives are left; a cleared wave may give a heart back (capped).
[Collection("Engine")]
public class BattleBHomeBaseTests
{
    const int EnemyLayer = 9;

    [Fact]
    public void LeakingEnemiesCostHeartsThenTheBaseRevivesAndRecoversAHeart()
    {
        var gm = BattleBFixture.Managers();
        var errors = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (t, st, ty) => { if (ty == LogType.Exception || ty == LogType.Error) errors.Add(t + st); };
        BattleBFixture.LocalPlayer();
        gm.EnemyLayers = 1 << EnemyLayer;
        gm.homebaseReviveCount = new("homebaseReviveCount") { Value = 1 };
        gm.homebaseReviveHeart = new("homebaseReviveHeart") { Value = 2 };
        gm.homebaseReviveRewindTime = new("homebaseReviveRewindTime") { Value = 3 };
        gm.homebaseRcvHeartPsblty = new("homebaseRcvHeartPsblty") { Value = 1 };
        new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        new GameObject("TerrainGridSystem").AddComponent<TGS.TerrainGridSystem>();
        new GameObject("LandManager").AddComponent<LandManager>().initCompleted = true;    // the base lands once the map is up
        var wm = new GameObject("WaveManager").AddComponent<WaveManager>();
        var level = BattleBFixture.Battle();
        level.currentMission = new FMission();
        var um = UIManager.Instance;
        um.WorldUICanvas = (RectTransform)new GameObject("WorldCanvas", typeof(RectTransform), typeof(Canvas)).transform;
        var indicator = Engine.Prefab("UIHomebaseHitIndicator");
        indicator.AddComponent<RectTransform>();
        um.UIHomebaseHitIndicatorPrefab = indicator.AddComponent<UIHomebaseHitIndicator>();
        var progress = Engine.Prefab("UICraftProgress");                            // the repair progress bar over the base
        progress.AddComponent<RectTransform>();
        Child(progress, "DetailText").AddComponent<Text>();
        Child(progress, "Bar").AddComponent<Image>();
        Child(progress, "Image").AddComponent<Image>();
        um.UICraftProgressPrefab = progress.AddComponent<UICraftProgress>();
        var map = new GameObject("UIMapPanel", typeof(RectTransform));          // heart counter: map panel/child 0/child 0
        var heartText = Child(Child(map, "Top"), "Heart");
        heartText.AddComponent<Text>();
        heartText.AddComponent<HeartText>();
        um.UIMapPanel = map.AddComponent<UIMapPanel>();
        var fx = Engine.Prefab("decHeartFx");                                       // the "-N" floating text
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
        hb.LvSettingDict[HomeBaseController.HomeBaseLevel.lv1] = new()
        {
            ColSize = Vector2.one * 2,
            LvDowngradeTo = HomeBaseController.HomeBaseLevel.none, LvRepairTo = HomeBaseController.HomeBaseLevel.none
        };
        home.SetActive(true);
        Engine.Step(1);

        Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
        Assert.True(hb.col.enabled);
        var enemy = EnemyPrefab();
        var a = gm.Spawn(enemy, Vector3.zero);
        Engine.Step(6);
        Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
        Assert.Equal(1, hb.Heart);
        Assert.Single(hb.LeakEnemy);
        Assert.False(a.gameObject.activeInHierarchy);               // the leaked enemy goes back to the pool

        gm.Spawn(enemy, Vector3.zero);                                        // the last heart: the base revives with 2
        Engine.Step(3);
        Assert.Equal(2, hb.Heart);
        Assert.Equal(2, hb.LeakEnemy.Count);
        Assert.False(level.bGameOver);

        hb.Heart = 1;
        wm.OnClearEnemyOfWave(1);                                    // a cleared wave gives a heart back, up to the max
        wm.OnClearEnemyOfWave(2);
        Assert.Equal(2, hb.Heart);
    }

    static GameObject EnemyPrefab()
    {
        var go = Engine.Prefab("enemy");
        go.layer = EnemyLayer;
        go.AddComponent<Rigidbody2D>();
        var c = go.AddComponent<BoxCollider2D>();
        c.size = Vector2.one;
        c.isTrigger = true;
        go.AddComponent<Prop>().id = EPropId.none;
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
