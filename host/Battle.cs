using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// The battle's level, enemies, towers, units and their AI: the level presets, prop prefabs and scene objects.
/// Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class BattleLevel
{
    /// <summary>Layers as the project's settings name them: enemies on the ground, buildings, servants, the home base.</summary>
    public const int EnemyLayer = 19, BuildingLayer = 13, ServantLayer = 10, HomeBaseLayer = 26, PlacedBuildLayer = (int)ELayerEnum.PlacedBuildingLayer;
    /// <summary>The first encounter's enemy (a sea crab) and the first team's cards (of those TeamManager's preset
    /// names for the war masters: the artillery and the warriors' barracks, with the arrow tower), and the barracks' servant.</summary>
    public const EPropId Enemy = EPropId.enm_sea_crab_i, Barracks = EPropId.pi_assemblyWarrior_i, Warrior = EPropId.sv_warrior_i;
    public static readonly EPropId[] FirstTeamCards = { EPropId.bd_arrowTower_i, EPropId.bd_artillery_i, Barracks };
    const string Props = "Assets/Prefabs/Res/Props/";
    /// <summary>The first infinity advance's battle manager prefab (AdvanceManager's infinity path list for advance 0).</summary>
    public const string InfinityManager = "Assets/Prefabs/SceneManager/Infinity/sea_td_inf_0.prefab";
    /// <summary>The infinity advances (EInfinityAdvanceLv's Lv0 to Lv11; those of 8 on report their scores to the
    /// leaderboard), each the first one's level, its battle manager prefab at its own path.</summary>
    public const int InfinityAdvances = 12;
    static string InfinityManagerOf(int advance) => InfinityManager.Replace("_0.prefab", $"_{advance}.prefab");

    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register()
    {
        for (var advance = 0; advance < InfinityAdvances; advance++) Engine.RegisterAsset(InfinityManagerOf(advance), InfinityManagerPrefab());
    }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template)
    {
        // GameManager's layers: what is an enemy (ground and sky).
        var gm = template("GameManager").GetComponent<GameManager>();
        gm.EnemyLayers = (1 << EnemyLayer) | (1 << 12);
        // A revived home base rewinds the enemies for three seconds first (the revive's heart and count stay the upgrades' bonus, none).
        gm.homebaseReviveRewindTime = new InstantlySaveLoadValue<float>("homebaseReviveRewindTime", 3, SyncMode.Save, null);

        // PropManager's prop prefabs by path: the team's towers and the level's enemy.
        var props = template("GameManager").GetComponent<PropManager>();
        Prefab(props, $"{Props}Building/{EPropId.bd_arrowTower_i}.prefab", Tower(EPropId.bd_arrowTower_i));
        Prefab(props, $"{Props}Building/{EPropId.bd_artillery_i}.prefab", ArtilleryPrefab());
        Prefab(props, $"{Props}Building/{Barracks}.prefab", BarracksPrefab());
        Prefab(props, $"{Props}Servant/{Warrior}.prefab", WarriorPrefab());
        Prefab(props, $"{Props}Enemy/{Enemy}.prefab", EnemyPrefab());
        // The road blocks a wave's land may carry (the land generator's barrier list), by their shapes.
        foreach (var (id, space) in new[] { (EPropId.pi_roadBlock_n, ESpace.oneOne), (EPropId.pi_roadBlock31_n, ESpace.threeOne),
                     (EPropId.pi_roadBlock13_n, ESpace.oneThree), (EPropId.pi_roadBlock12_n, ESpace.oneTwo),
                     (EPropId.pi_roadBlock21_n, ESpace.twoOne), (EPropId.pi_roadBlock22_n, ESpace.twoTwo) })
            Prefab(props, $"{Props}Building/{id}.prefab", RoadBlock(id, space));

        // AdvanceManager: the encounter's enemy HP and attack multipliers (×1 at encounter 0 and on).
        var am = template("AdvanceManager").GetComponent<AdvanceManager>();
        am.encounterHpCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        am.encounterAtkCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1));
        am.encounterClearRewardList.Add(new FPropNum { id = EPropId.misc_coin, num = 100 });
        // Its three stars: the level cleared, with no crab leaked, within ten minutes (and the all-star reward).
        am.encounterStarRequirementList[0].AddRange(new StarRequirement[] { new GameClearStarRequirement(),
            new LeakEnemyStarRequirement { leakEnemyNum = 0 }, new GameTimeStarRequirement { requireGameTime = 600 } });
        am.encounterAllStarRewardList.Add(new FPropNum { id = EPropId.misc_coin, num = 50 });
        // Its infinity advances: each one's battle manager (loaded lazily from its path).
        for (var advance = 0; advance < InfinityAdvances; advance++)
        {
            am.infinityAdvanceSceneManagerPathDict[advance] = new List<string> { InfinityManagerOf(advance) };
            am.infinityAdvanceSceneManagerDict[advance] = new List<SceneManagerTowerDefense>();
        }
        // An infinity card with no record yet reads its star lines from the encounters' list at its index: none.
        while (am.encounterStarRequirementList.Count < InfinityAdvances) am.encounterStarRequirementList.Add(new List<StarRequirement>());
    }

    internal static void Prefab(PropManager props, string path, Prop prefab)
    {
        props.idPropPathDict[prefab.id] = path;
        Engine.RegisterAsset(path, prefab.gameObject);
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) => Tips(window);

    /// <summary>
    /// The screen tip the window canvas's register hands UIManager (ShowInfo spawns its copies on the canvas): its
    /// text and icon; the camp, the battles and the entrance hold it.
    /// </summary>
    internal static void Tips(GameObject window)
    {
        var go = Child(window, "UITips");
        go.AddComponent<RectTransform>();
        go.SetActive(false);
        var tips = go.AddComponent<UITips>();
        tips.infoTxt = Child(go, "info").AddComponent<Text>();
        tips.iconImg = Child(go, "icon").AddComponent<Image>();
        typeof(WindowCanvasRegister).GetField("UITips", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(window.GetComponent<WindowCanvasRegister>(), tips);
    }

    /// <summary>
    /// What the battle scene holds besides the common set: the wave manager's next-wave button prefabs, the land
    /// manager's layers, the path graph's blocking layers.
    /// </summary>
    public static void Battle(GameObject window)
    {
        Tips(window);
        var wm = UnityEngine.Object.FindObjectOfType<WaveManager>();
        wm.NextWaveBtnPrefab = NextWaveButton("NextWaveBtn");
        wm.NextWaveSpecialBtnPrefab = NextWaveButton("NextWaveSpecialBtn");
        wm.NextWaveBtnForSpawner = NextWaveButton("NextWaveBtnForSpawner");
        var lm = UnityEngine.Object.FindObjectOfType<LandManager>();
        lm.WallMap.gameObject.layer = (int)ETilemapTag.barrier; // the lands' walls it takes over (LandManager.SetupLandCellTag) block the way
        lm.BlockMoveLayer = (1 << BuildingLayer) | (1 << (int)ETilemapTag.barrier);
        lm.PlacedBuildLayer = 1 << PlacedBuildLayer;
        var graphs = (AstarPath.active ?? UnityEngine.Object.FindObjectOfType<AstarPath>()).data.graphs;
        var graph = (Pathfinding.GridGraph)graphs[0];
        graph.collision.mask = lm.BlockMoveLayer;
        graph.collision.diameter = 0.9f; // a node's own cell only, not its neighbour's wall
        ((Pathfinding.GridGraph)graphs[1]).collision.mask = 1 << BuildingLayer; // over the walls: the gulls fly there

        // The wave multipliers every spawned enemy gets (BuffManager's table is the skills area's: added where missing).
        foreach (var id in new[] { EBuffId.basebf_maxHpScale, EBuffId.bf_modDmg, EBuffId.basebf_moveSpdMod })
            BuffManager.Instance.BuffDict.TryAdd(id, new FBuff { id = id, val = 1 });

        // The home base's "-N" text a leak raises over it.
        var fx = Engine.Prefab("decHeartFx");
        fx.AddComponent<RectTransform>();
        fx.AddComponent<CanvasGroup>();
        Child(fx, "Text").AddComponent<Text>();
        var homeBase = UnityEngine.Object.FindObjectOfType<HomeBaseController>();
        homeBase.decHeartFx = fx;
        // Its body: a blank skeleton (placeholder art) that plays its landing, hit and, on a loss, its "coverBreakdown",
        // whose end lets the lost level show its panels.
        homeBase.transform.Find("skeleton").gameObject.AddComponent<Spine.Unity.SkeletonAnimation>();
    }

    // ---------------------------------------------------------------- the level

    static LevelWaveEnemyPreset _preset;
    /// <summary>The first encounter's level data (one preset shared by the battle scene's manager and its prefab).</summary>
    public static LevelWaveEnemyPreset Preset => _preset ??= LevelPreset();

    /// <summary>
    /// Three waves of crabs (4, 6, 8), each from a land that rises with it (one land to build on at the start), flat
    /// curves (×1 stats, one squad, 10 coins a wave), the card shop's rarity weights.
    /// </summary>
    internal static LevelWaveEnemyPreset LevelPreset()
    {
        var preset = ScriptableObject.CreateInstance<LevelWaveEnemyPreset>();
        preset.hpMulCurve = preset.atkMulCurve = preset.spdMulCurve = preset.squadCountCurve = Flat(1);
        preset.doubleBpSqdPsbltCurve = preset.tripleBpSqdPsbltCurve = Flat(0);
        preset.coinCurve = Flat(10);
        preset.lvClearRewards = new EPropId[0]; // a cleared level adds no interactable of its own (an asset's array is never null)
        preset.firstWavePrepTime = 60; // the first wave starts on its button, or after a minute
        preset.waveSelectionPool = new List<WaveSelectionPreset>();
        var squad = ScriptableObject.CreateInstance<EnemySquadPreset>();
        preset.waveSpawnInfoDict[squad] = new List<List<WaveManager.FSpawnInfo>>();
        preset.waveLandCountDict[0] = 1; // a land beside the home land to build on
        for (var wave = 1; wave <= 3; wave++)
        {
            preset.waveEnemyInfoList.Add(new WaveManager.FEnemyWaveInfo { squadCount = 1 }); // the level's one squad a wave
            preset.waveLandCountDict[wave] = 1; // the wave's spawner comes on its own land
            preset.waveSpawnInfoDict[squad].Add(new List<WaveManager.FSpawnInfo>
            {
                new()
                {
                    nextWavePrepTime = wave < 3 ? 20 : 999,
                    spawnList = { new WaveManager.FEnemySquadInfo { enemies = Enumerable.Repeat(Enemy, 2 + 2 * wave).ToList(), interval = 0.5f, coinNum = 4 } },
                },
            });
        }
        preset.waveLandCountDict[4] = 1; // past the last wave: no land comes, and no further wave is set up
        preset.wavePssbleEnemyList[1] = new List<EnemySquadPreset> { squad };
        // The card shop's rarity weights from wave 0 (common, rare, legend), for team and public cards alike.
        preset.waveMajorShopRarity[0] = new LevelWaveEnemyPreset.MajorShopRarity
            { rarityWeights = new List<float> { 6, 3, 1 }, publicRarityWeights = new List<float> { 6, 3, 1 } };
        preset.landGenerator = Engine.Prefab("LandGenerator").AddComponent<LandGenerator>();
        return preset;
    }

    static AnimationCurve Flat(float value) => new AnimationCurve(new Keyframe(0, value), new Keyframe(100, value));

    /// <summary>
    /// The first infinity advance's level: endless waves made from one squad preset (crab squads of 3 to 6), every tenth
    /// a boss wave (a crab leading it, the boss the wave info's button names), each next wave counting down 15 s after
    /// the last crab came out and then beginning on its own; one land to build on, the spawner on it.
    /// </summary>
    static LevelWaveEnemyPreset InfinityPreset()
    {
        var preset = ScriptableObject.CreateInstance<LevelWaveEnemyPreset>();
        preset.hpMulCurve = preset.atkMulCurve = preset.spdMulCurve = preset.squadCountCurve = Flat(1);
        preset.doubleBpSqdPsbltCurve = preset.tripleBpSqdPsbltCurve = Flat(0);
        preset.coinCurve = Flat(10);
        preset.nextWavePrepTime = 15;
        preset.lvClearRewards = new EPropId[0];
        preset.waveSelectionPool = new List<WaveSelectionPreset> { BattleFx.WaveSelection };
        var squads = ScriptableObject.CreateInstance<EnemySquadPreset>();
        for (var n = 3; n <= 6; n++)
            squads.enemySquadList.Add(new WaveManager.FEnemySquadInfo { enemies = Enumerable.Repeat(Enemy, n).ToList(), interval = 0.5f });
        preset.wavePssbleEnemyList[1] = new List<EnemySquadPreset> { squads };
        preset.bossWaveInterval = 10;
        for (var wave = 10; wave <= 60; wave += 10) // (infinity's 60 waves)
            preset.wavePssbleBossSpawnInfo[wave] = new List<WaveManager.FSpawnInfo> { new() { spawnList = { new WaveManager.FEnemySquadInfo { enemies = new List<EPropId> { Enemy } } } } };
        preset.waveLandCountDict[0] = 1;
        preset.waveMajorShopRarity[0] = Preset.waveMajorShopRarity[0];
        preset.landGenerator = Engine.Prefab("LandGenerator").AddComponent<LandGenerator>();
        return preset;
    }

    /// <summary>
    /// The infinity battle manager prefab: the encounter's fields with the infinity preset, its own next-wave button
    /// (normal and "unclaimed reward" texts, the boss colour image, the countdown bar) and one spawner a wave, with no
    /// reward after a wave.
    /// </summary>
    static GameObject InfinityManagerPrefab()
    {
        var prefab = Engine.Prefab("SceneManagerInfinity");
        var canvas = Child(prefab, "canvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        var btn = Child(canvas, "InfNextWaveBtn");
        btn.AddComponent<RectTransform>();
        var button = btn.AddComponent<Button>();
        button.targetGraphic = btn.AddComponent<Image>();
        Child(btn, "normalTxt").AddComponent<Text>();
        Child(btn, "specialTxt").AddComponent<Text>().gameObject.SetActive(false);
        Child(btn, "img").AddComponent<Image>();
        var bar = Child(btn, "time").AddComponent<Image>();
        btn.AddComponent<InfPickEnemyBtn>();
        var manager = ManagerOn(prefab, "SceneManagerInfinity", InfinityPreset(), ("nextWaveBtn", button), ("spawnEnemyTimeBar", bar),
            ("spawnRewardCurve", Flat(0)), ("spawnBossRewardCurve", Flat(0)), ("spawnerCountWaveCurve", Flat(1)));
        typeof(SceneManagerTowerDefense).GetField("missionType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(manager, EMissionType.infinity); // its serialized mission type (a private field of the base class)
        var boat = prefab.AddComponent<SpawnPirateBoat>(); // a pirate boat comes as the first wave begins
        (boat.spawnMinWave, boat.pirateBoatSpawnPossibility, boat.spawnOnWaveBegin) = (1, 1, true);
        return prefab;
    }

    /// <summary>The encounter's battle manager fields: scene, level presets, lands and bridges, the enemy spawner; its
    /// hand dealt as three picks of two of the chosen team's cards (as many as the team's first cards).</summary>
    public static Component BattleManagerOn(GameObject go) => ManagerOn(go, "SceneManagerTowerDefense", Preset, ("InitMajorCardNum", 3));

    internal static Component ManagerOn(GameObject go, string type, LevelWaveEnemyPreset preset, params (string, object)[] more)
    {
        var transit = new GameObject("UITransitPanel", typeof(RectTransform));
        transit.transform.SetParent(go.transform, false);
        Scenes.Add(transit, "UITransitPanel");
        return Scenes.Add(go, type, new (string, object)[] { ("_thisScene", EScene.sea_td),
            ("LevelWaveEnemyDict", new Dictionary<int, List<LevelWaveEnemyPreset>> { [1] = new() { preset } }),
            ("randomCard", EPropId.none), ("InitPublicCardNum", 0), // no fixed hand: the chosen team's cards dealt by the code (picks of two)
            ("bfRwdMultiplier", 1f), ("expectedClearMinutes", 5f), // a clear's bird food: 20 a minute of the five it is expected to take
            ("LandPrefabsList", new List<LandInfoBasic> { HomeLand(), Land("land_sea_1", true) }),
            ("BridgePrefabList", new List<BridgeInfoBasic> { Bridge("bridge_sea_h", false), Bridge("bridge_sea_v", true) }),
            ("EnemySpawner", Spawner()) }.Concat(more).ToArray());
    }

    static LandInfoBasic _homeLand;
    /// <summary>The first land of a level (the home base's): a 5×5 "land" tilemap (layer 9) and its "wall" tilemap.</summary>
    public static LandInfoBasic HomeLand() => _homeLand ??= Land("land_sea_0", false);

    static readonly Dictionary<string, LandInfoBasic> Lands = new();
    /// <summary>
    /// A 5×5 sea land prefab; blueDots: the spawner's mark a wave's land carries. Its "wall" tilemap (Barrier layer 11)
    /// also rings the land one cell out: LandManager.SetupLandCellTag makes those cells barrier cells (walls; a bridge
    /// laid there takes its walls away), where a place-out item stands.
    /// </summary>
    static LandInfoBasic Land(string name, bool blueDots)
    {
        if (Lands.TryGetValue(name, out var made)) return made;
        var prefab = Engine.Prefab(name);
        var wallMap = Child(prefab, "wall").AddComponent<Tilemap>();
        wallMap.gameObject.layer = (int)ETilemapTag.barrier;
        var land = Child(prefab, "land");
        land.layer = (int)ELayer.Land;
        var landMap = land.AddComponent<Tilemap>();
        land.AddComponent<TilemapRenderer>();
        var tile = ScriptableObject.CreateInstance<Tile>();
        for (var x = -3; x <= 3; x++)
            for (var y = -3; y <= 3; y++)
            {
                if (Math.Abs(x) < 3 && Math.Abs(y) < 3) landMap.SetTile(new Vector3Int(x, y, 0), tile);
                wallMap.SetTile(new Vector3Int(x, y, 0), tile);
            }
        var blue = Child(prefab, "blueDots");
        Child(prefab, "blackDots");
        if (blueDots) Child(blue, "dot").transform.localPosition = new Vector3(1, 0.5f);
        prefab.AddComponent<LandObstacles>();
        var info = prefab.AddComponent<LandInfoBasic>();
        info.SetupLandPos(); // the land cells, connecting edges and marks, as the prefab's editor buttons bake them
        info.SetupDotPos();
        Engine.RegisterAsset($"Assets/Prefabs/Res/Lands/sea/{name}.prefab", prefab); // a land info loads it by path
        return Lands[name] = info;
    }

    static readonly Dictionary<string, BridgeInfoBasic> Bridges = new();
    /// <summary>A bridge over the one-cell gap between two lands: five cells across (ud: between lands above and below), its
    /// "wall" tilemap under them.</summary>
    static BridgeInfoBasic Bridge(string name, bool ud)
    {
        if (Bridges.TryGetValue(name, out var made)) return made;
        var prefab = Engine.Prefab(name);
        var wallMap = Child(prefab, "wall").AddComponent<Tilemap>();
        var land = Child(prefab, "land");
        land.layer = (int)ELayer.Bridge;
        var map = land.AddComponent<Tilemap>();
        land.AddComponent<TilemapRenderer>();
        var bridge = prefab.AddComponent<BridgeInfoBasic>();
        bridge.ud = ud;
        var tile = ScriptableObject.CreateInstance<Tile>();
        for (var i = 0; i < 5; i++)
        {
            var pos = ud ? new Vector2(i, 0) : new Vector2(0, i);
            bridge.availPos.Add(pos);
            map.SetTile(new Vector3Int((int)pos.x, (int)pos.y, 0), tile);
            wallMap.SetTile(new Vector3Int((int)pos.x, (int)pos.y, 0), tile); // under it: the lands' walls there give way (SetupLandCellTag)
        }
        Engine.RegisterAsset($"Assets/Prefabs/Res/Lands/sea/{name}.prefab", prefab); // a bridge info loads it by path
        return Bridges[name] = bridge;
    }

    /// <summary>The enemy spawner a wave's land carries: path-line canvas (ground and sky lines), particles, body.</summary>
    static GameObject Spawner()
    {
        var go = Engine.Prefab("EnemySpawner");
        var canvas = Child(go, "lineCanvas");
        canvas.AddComponent<Canvas>();
        Child(canvas, "line").AddComponent<UILineRenderer>();
        Child(canvas, "skyLine").AddComponent<UILineRenderer>();
        Child(go, "vfx").AddComponent<ParticleSystem>();
        Scenes.Add(go, "EnemySpawner", ("spawnerObject", Child(go, "spawner")));
        return go;
    }

    /// <summary>The next-wave button prefab: image, time fill, path line.</summary>
    static GameObject NextWaveButton(string name)
    {
        var go = Engine.Prefab(name);
        go.AddComponent<RectTransform>().sizeDelta = Vector2.one; // a cell on the world canvas, over its land
        var image = go.AddComponent<Image>();
        Child(go, "btnImg").AddComponent<Image>();
        Child(Child(go, "time"), "fill").AddComponent<Image>();
        Child(go, "line").AddComponent<UILineRenderer>();
        Child(go, "specialTxt").AddComponent<Text>(); // the special button's "unclaimed reward" text and icon
        Child(go, "specialImg").AddComponent<Image>();
        var btn = go.AddComponent<NextWaveBtn>();
        btn.targetGraphic = image;
        btn.optImgList.AddRange(Enumerable.Range(0, 3).Select(i => (Sprite)Engine.Placeholder(typeof(Sprite), name + i)));
        btn.optColorList.AddRange(new[] { Color.white, Color.red });
        return go;
    }

    // ---------------------------------------------------------------- units

    /// <summary>A Spine skeleton (JSON export): idle, run, an attack firing "shoot" at 0.1 s, die.</summary>
    internal static Spine.Unity.SkeletonAnimation Skeleton(GameObject owner)
    {
        var go = Child(owner, "skeleton");
        go.SetActive(false);
        var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        data.skeletonJSON = new TextAsset("{\"events\":{\"shoot\":{}},\"animations\":{\"idle\":{},\"run\":{},\"die\":{},"
            + "\"atk\":{\"events\":[{\"time\":0.1,\"name\":\"shoot\"},{\"time\":0.3,\"name\":\"end\"}]}}}");
        var body = go.AddComponent<Spine.Unity.SkeletonAnimation>();
        body.skeletonDataAsset = data;
        var bones = Child(go, "bones");
        Child(bones, "ikTarget"); // its aim bone, which AIActionSpineAttack moves onto the target: its shots leave towards it
        go.AddComponent<Spine.Unity.SkeletonUtility>().boneRoot = bones.transform; // its bones, hidden while a frog spell swaps the body
        go.SetActive(true);
        return body;
    }

    internal static AIController AI(GameObject go, params FActionRequireInfo[] table)
    {
        var ai = go.AddComponent<AIController>();
        ai.ActionRequirementList = table.ToList();
        return ai;
    }

    internal static FActionRequireInfo Row(AIRequirement[] requirements, params AIAction[] actions) => new() { requirements = requirements, actions = actions };

    /// <summary>
    /// The level's enemy: walks the path graph to the home base (its target), HP, buffs, a body on the enemy layer. A
    /// servant's strike turns it on that servant, which it bites (twice a second, two bites fell a warrior) while they
    /// fight each other in its reach; a servant out of its reach it leaves, a fallen one's crab walks on to the home base
    /// (its walk breaks off for that).
    /// </summary>
    internal static Prop EnemyPrefab(EPropId id = Enemy)
    {
        var go = Engine.Prefab(id.ToString());
        go.layer = EnemyLayer;
        go.AddComponent<Rigidbody2D>().drag = 10;
        var body = go.AddComponent<CircleCollider2D>();
        body.radius = 0.6f;
        body.isTrigger = true; // it touches the home base's body (a leak) instead of being stopped by it
        go.AddComponent<Pathfinding.Seeker>();
        var enemy = go.AddComponent<Enemy>();
        (enemy.id, enemy.contains) = (id, new FPropNum[0]); // no price (the encyclopedia reads it once met)
        go.AddComponent<HPComponent>().MaxHP = 30;
        go.AddComponent<BuffComponent>();
        enemy.skeleAnim = Skeleton(go); // its body, which a frog spell's end puts back from the prefab's
        var bite = new AIActionSpineAttack { AnimationName = "atk", AtkProp = Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0, keepTgt = true };
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireHitSenderInCertainLayer { layer = 1 << ServantLayer },
                new AIRequireHasBuff { buffId = EBuffId.dbf_beFrog, bOpposite = true } }, new AIActionChangeTargetOnGetHit()), // a frog (its spell cleared its target) turns on no one
            Row(new AIRequirement[] { new AIRequireBattleEachOther(), new AIRequireTargetInMaxRange() }, bite),
            Row(new AIRequirement[] { new AIRequireTargetInCertainLayer { targetLayer = 1 << ServantLayer }, new AIRequireTargetInMaxRange { bOpposite = true } }, new AIActionRemoveTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSetTargetHomebase()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, new AIActionGoPath { refreashPathTime = 1, canBreak = true }));
        ai.HitLayers = 1 << HomeBaseLayer;
        (ai.BaseAtk, ai.BaseAtkSpd) = (30, 40); // two bites a second
        ai.AtkRange = new Vector3(3, 3, 0); // its reach (a warrior's)
        return enemy;
    }

    /// <summary>A card's tower: a 1×1 building at its price (one copy in a deck), searching the enemy layers and
    /// shooting arrows at them (special: a row before the attack, taken when its requirements hold).</summary>
    static Prop Tower(EPropId id, FActionRequireInfo special = null)
    {
        var go = Building(id, 5);
        var attack = new AIActionSpineAttack { actionId = 2, AnimationName = "atk", AtkProp = Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0 };
        var rows = new List<FActionRequireInfo> { Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, attack) };
        if (special != null) rows.Insert(1, special);
        var ai = AI(go, rows.ToArray());
        ai.HitLayers = (1 << EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(20, 20, 0);
        ai.BaseAtk = 30;
        return go.GetComponent<Building>();
    }

    /// <summary>A 1×1 building card at its price in coins, one copy in a deck, with HP, buffs and a skeleton (its collider on
    /// its cell, half a cell above its foot, where Building.GetBound and BuildManager.IsAvailBuildPos look for it).</summary>
    static GameObject Building(EPropId id, int price)
    {
        var go = Engine.Prefab(id.ToString());
        go.layer = BuildingLayer;
        var box = go.AddComponent<BoxCollider2D>();
        (box.size, box.offset) = (new Vector2(0.9f, 0.9f), new Vector2(0, 0.5f));
        var building = go.AddComponent<Building>();
        building.id = id;
        building.space = ESpace.oneOne;
        building.maxNum = 1;
        building.Image = (Sprite)Engine.Placeholder(typeof(Sprite), id.ToString()); // its card's icon (blank art)
        building.contains = new[] { new FPropNum { id = EPropId.misc_coin, num = price } };
        go.AddComponent<HPComponent>().MaxHP = 100;
        go.AddComponent<BuffComponent>();
        go.AddComponent<LevelComponent>(); // its card's level (the team's card levels), read by the clear time's reward
        Skeleton(go);
        return go;
    }

    /// <summary>
    /// The artillery: an arrow tower (its attack action 2) whose energy fills in two seconds; full, its special attack (action 1, its
    /// Artillery behaviour's) fires a big stone that sends a rock push along its way, spending the energy in half a second.
    /// </summary>
    static Prop ArtilleryPrefab()
    {
        var special = new AIActionSpineEnergyAttack { actionId = 1, AnimationName = "atk", AtkProp = Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0, costEnergy = 200, bExitClearEnergy = true };
        var tower = Tower(EPropId.bd_artillery_i, Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true }, new AIRequireEnergyMoreThan { percent = 1 } }, special));
        var energy = tower.gameObject.AddComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.EnergyRecoverSpeed, energy.bHideSlider) = (100, 50, true);
        var artillery = tower.gameObject.AddComponent<Artillery>();
        (artillery.atkActionId, artillery.specialAtkActionId) = (2, 1);
        artillery.rockPushDmg = Shot("rockPush", 1);
        artillery.slowArea = Shot("slowArea", 0);
        artillery.slowArea.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        return tower;
    }

    /// <summary>The warriors' barracks: a building that keeps two warriors, each revived five seconds after it falls.</summary>
    static Prop BarracksPrefab()
    {
        var go = Building(Barracks, 5);
        var barracks = go.AddComponent<CraftBarrack>();
        barracks.PropTimeNumDict[Warrior] = new FTimeNum { time = 5, num = 2 };
        return go.GetComponent<Building>();
    }

    /// <summary>
    /// The barracks' warrior: walks back to its rally point by its barracks while no crab is near, else searches
    /// and strikes the crabs in reach.
    /// </summary>
    static Prop WarriorPrefab()
    {
        var go = Engine.Prefab(Warrior.ToString());
        go.layer = ServantLayer;
        go.AddComponent<Rigidbody2D>().drag = 10;
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        go.AddComponent<Pathfinding.Seeker>();
        var servant = go.AddComponent<Servant>();
        servant.id = Warrior;
        go.AddComponent<HPComponent>().MaxHP = 50;
        go.AddComponent<BuffComponent>();
        go.AddComponent<LevelComponent>(); // its card's level (the train camp sets it on the card's related props; AIController reads it)
        Skeleton(go);
        servant.skeleAnim = go.GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true); // the body its barracks' card shows
        var energy = go.AddComponent<EnergyComponent>(); // its energy (the tutorial fills it once the skill is cast)
        (energy.MaxEnergy, energy.bHideSlider) = (100, true);
        var strike = new AIActionSpineAttack { AnimationName = "atk", AtkProp = Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0 };
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget(), new AIRequireFarFromRally { range = 0.5f } }, new AIActionGoRally { refreashPathTime = 1 }),
            Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, strike));
        ai.HitLayers = (1 << EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(3, 3, 0);
        ai.BaseAtk = 10;
        return servant;
    }

    /// <summary>A road block: a building of its shape on the blocking layer, with its own HP.</summary>
    internal static Prop RoadBlock(EPropId id, ESpace space)
    {
        var go = Engine.Prefab(id.ToString());
        go.layer = BuildingLayer;
        go.AddComponent<BoxCollider2D>();
        var building = go.AddComponent<Building>();
        (building.id, building.space, building.contains) = (id, space, new FPropNum[0]); // no price (nothing back when it is removed)
        Cells(go);
        go.AddComponent<HPComponent>().MaxHP = 50;
        return building;
    }

    /// <summary>Sizes a building's collider over the cells of its shape, from its foot at the bottom middle of the first,
    /// as Building.GetBound and BuildManager.IsAvailBuildPos look for them; answers their size.</summary>
    internal static Vector2 Cells(GameObject go)
    {
        Vector2 size = go.GetComponent<Building>().GetWidthHeight();
        var box = go.GetComponent<BoxCollider2D>();
        (box.size, box.offset) = (size - new Vector2(0.1f, 0.1f), new Vector2(size.x - 1, size.y) / 2);
        return size;
    }

    /// <summary>A projectile of the artillery's big stone (damage ×mul of what its owner gives it).</summary>
    static AttackProp Shot(string name, float mul)
    {
        var go = Engine.Prefab(name);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        var shot = go.AddComponent<AttackProp>();
        shot.AtkPrm = new FAtkParam(mul);
        shot.MoveForce = 50; // a collider width a physics step at most: faster, it would pass through its target between two steps
        return shot;
    }

    static GameObject _arrow;
    /// <summary>The arrow projectile: trigger collider, rigidbody, AttackProp passing the owner's attack on (×1), locked on its target.</summary>
    static GameObject Arrow()
    {
        if (_arrow) return _arrow;
        _arrow = Engine.Prefab("arrow");
        _arrow.AddComponent<Rigidbody2D>();
        _arrow.AddComponent<CircleCollider2D>().isTrigger = true;
        var shot = _arrow.AddComponent<AttackProp>();
        shot.AtkPrm = new FAtkParam(1);
        shot.MoveForce = 50; // fast (as the stone, not through its target between two steps), and turning after its target
        shot.bLockon = true;
        return _arrow;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
