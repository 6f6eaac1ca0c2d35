using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

// B5: pressing the next-wave button starts wave 1 (its land rises, the spawner on it sends the squad); when the
// spawn is done the next-wave countdown runs and starts wave 2 on its own.
[Collection("Engine")]
public class BattleAWaveTests : System.IDisposable
{
    const EPropId EnemyId = EPropId.enm_desert_beetle_ii;

    public void Dispose() => BattleFixture.Done();

    [Fact]
    public void ButtonStartsTheWaveAndTheCountdownStartsTheNext()
    {
        var (wm, mission) = Level(prepTime: 2f);
        var btn = FirstButton(wm);
        Press(btn);
        Engine.Step(60);                                   // the land rises (0.25 s), the spawner sends 2 enemies 0.2 s apart
        Assert.Equal(1, wm.WaveCount);
        Assert.Equal(2, wm.WaveEnemyDict[1].Count);
        Assert.False(btn.gameObject.activeSelf);           // the pressed button is taken away
        Assert.Single(UIManager.Instance.UINextWaveSpawnerPanel.GetComponentsInChildren<NextWaveBtn>());   // wave 2's button shows

        Engine.Step(60);                                   // 1 s into the 2 s countdown: still waiting
        Assert.Equal(1, wm.WaveCount);
        Assert.InRange(wm.PortionOfWaveNow, 0.2f, 0.8f);
        Engine.Step(120);
        Assert.Equal(2, wm.WaveCount);
        Assert.NotEmpty(wm.WaveEnemyDict[2]);
        Assert.Equal(2, mission.waveData.Count);
        Assert.Empty(BattleFixture.Errors);
    }

    // A second press while the wave is starting starts nothing more; a prep time of 999 means no countdown (the
    // player starts wave 2 from the button on its spawner); after game over the countdown starts nothing.
    [Fact]
    public void PressGuardWaitingWaveAndGameOverStopTheCountdown()
    {
        var (wm, mission) = Level(prepTime: 999f);
        var btn = FirstButton(wm);
        Press(btn);
        Press(btn);
        Engine.Step(360);
        Assert.Single(mission.waveData);
        Assert.Equal(1, wm.WaveCount);
        Assert.Equal(0, wm.PortionOfWaveNow);
        Press(UIManager.Instance.UINextWaveSpawnerPanel.GetComponentInChildren<NextWaveBtn>());
        Engine.Step(60);
        Assert.Equal(2, wm.WaveCount);
        Assert.Empty(BattleFixture.Errors);

        (wm, mission) = Level(prepTime: 2f);
        Press(FirstButton(wm));
        Engine.Step(60);
        GameManager.Instance.SceneManager_TD.bGameOver = true;
        Engine.Step(240);
        Assert.Equal(1, wm.WaveCount);
    }

    /// <summary>The first wave's button, as SpawnNextWaveBtn puts it on the panel once the first lands are in.</summary>
    static NextWaveBtn FirstButton(WaveManager wm)
    {
        var btn = GameManager.Instance.Spawn(wm.NextWaveBtnPrefab, Vector3.zero, UIManager.Instance.UINextWavePanel.transform);
        Engine.Step(2);
        return btn.GetComponent<NextWaveBtn>();
    }

    /// <summary>
    /// A level in play before its first wave: the battle scene with its mission and wave preset (3 waves, squads of 2
    /// enemies, as the level's Odin preset would hold them), a land for each wave cached for spawning with a spawner
    /// mark (wave 2's and 3's spawners stand by from the start), the managers the spawn reaches, the next-wave panels.
    /// </summary>
    static (WaveManager, FMission) Level(float prepTime)
    {
        BattleFixture.Managers();
        new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        new GameObject("MissionManager").AddComponent<MissionManager>();
        var am = new GameObject("AdvanceManager").AddComponent<AdvanceManager>();
        var audio = new GameObject("AudioManager");
        audio.SetActive(false);
        audio.AddComponent<AudioManager>().mixer = new AudioMixer();
        audio.SetActive(true);
        var buffs = new GameObject("BuffManager");
        buffs.SetActive(false);
        var bm = buffs.AddComponent<BuffManager>();
        bm.CardBuffsDict.Add(EPropId.none, new());
        bm.BuffDict = new();
        foreach (var id in new[] { EBuffId.basebf_maxHpScale, EBuffId.bf_modDmg, EBuffId.basebf_moveSpdMod })
            bm.BuffDict[id] = new FBuff { id = id, val = 1 };          // the wave multipliers enemies get
        buffs.SetActive(true);
        new GameObject("TerrainGridSystem").AddComponent<TGS.TerrainGridSystem>();
        new GameObject("AstarPath").AddComponent<AstarPath>().data.AddGraph(typeof(Pathfinding.GridGraph));
        LandManager.Instance.SetupGraphsTGS(new Bounds(new Vector3(0.5f, 0.5f), new Vector3(24, 12)));
        BattleFixture.PropTable();
        var enemy = BattleFixture.PropPrefab<Enemy>(EnemyId);
        enemy.gameObject.AddComponent<HPComponent>().MaxHP = 10;
        enemy.gameObject.AddComponent<BuffComponent>();

        var scene = BattleFixture.DormantBattleScene();
        scene.EnemySpawner = Spawner();
        var preset = ScriptableObject.CreateInstance<LevelWaveEnemyPreset>();
        preset.landGenerator = new GameObject("LandGenerator").AddComponent<LandGenerator>();
        for (var i = 0; i < 3; i++) preset.waveEnemyInfoList.Add(new WaveManager.FEnemyWaveInfo());
        var squad = ScriptableObject.CreateInstance<EnemySquadPreset>();
        preset.wavePssbleEnemyList[1] = new List<EnemySquadPreset> { squad };
        scene.LevelWaveEnemyDict[1] = new List<LevelWaveEnemyPreset> { preset };
        am.encounterAdvanceSceneManagerDict[0] = new List<SceneManagerTowerDefense> { scene };
        am.encounterAdvanceSceneManagerPathDict[0] = new List<string>();
        var mission = new FMission { advance = 0, lv = 1, missionType = EMissionType.encounter, selectedSceneManagerIndex = 0, selectedLevelPresetIndex = 0 };
        mission.waveSelectSquadDict[1] = new List<EnemySquadPreset> { squad };
        mission.waveEnemyDataDict[squad] = new Dictionary<int, WaveManager.FSpawnInfo> { [1] = Wave(prepTime), [2] = Wave(prepTime) };
        scene.currentMission = mission;

        EnemySpawner.WaveSpawnerDict = new Dictionary<int, List<EnemySpawner>>();   // as the level's start (wave 0) clears it
        var landPrefab = Land();
        foreach (var (id, x) in new[] { (1, 0.5f), (2, 6.5f), (3, -5.5f) })
        {
            var land = new FLandInfo { id = id, CenterPos = new Vector3(x, 0.5f), landPrefab = landPrefab, spawnWave = id };
            land.PosLandMarkDict[new Vector3(1, 0.5f)] = EPropId.none;      // the spawner's blue-dot mark
            if (id < 3) LandManager.Instance.posLandDict[land.CenterPos] = land;   // wave 3's land only stands by
            LandManager.Instance.landInfoWaitForSpawn.Add(land);
        }

        var wm = new GameObject("WaveManager").AddComponent<WaveManager>();
        wm.NextWaveBtnPrefab = Button("NextWaveBtn");
        wm.NextWaveBtnForSpawner = Button("NextWaveBtnForSpawner");
        UIManager.Instance.UINextWavePanel = Panel("UINextWavePanel");
        UIManager.Instance.UINextWaveSpawnerPanel = Panel("UINextWaveSpawnerPanel");
        return (wm, mission);
    }

    static WaveManager.FSpawnInfo Wave(float prepTime) => new WaveManager.FSpawnInfo
    {
        nextWavePrepTime = prepTime,
        spawnList = { new WaveManager.FEnemySquadInfo { enemies = { EnemyId, EnemyId }, interval = 0.2f } }
    };

    static void Press(NextWaveBtn btn)
    {
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(btn.gameObject, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(btn.gameObject, data, ExecuteEvents.pointerUpHandler);
    }

    /// <summary>The next-wave button prefab: image, time fill, path line.</summary>
    static GameObject Button(string name)
    {
        var go = Engine.Prefab(name);
        go.AddComponent<RectTransform>();
        var image = go.AddComponent<Image>();
        Child(go, "btnImg").AddComponent<Image>();
        Child(Child(go, "time"), "fill").AddComponent<Image>();
        Child(go, "line").AddComponent<UILineRenderer>();
        var btn = go.AddComponent<NextWaveBtn>();
        btn.targetGraphic = image;
        btn.optImgList.AddRange(new Sprite[3]);
        btn.optColorList.AddRange(new[] { Color.white, Color.red });
        return go;
    }

    /// <summary>The enemy spawner prefab: path-line canvas (ground and sky lines), particles, spawner body.</summary>
    static GameObject Spawner()
    {
        var go = Engine.Prefab("EnemySpawner");
        var canvas = Child(go, "lineCanvas");
        canvas.AddComponent<Canvas>();
        Child(canvas, "line").AddComponent<UILineRenderer>();
        Child(canvas, "skyLine").AddComponent<UILineRenderer>();
        Child(go, "vfx").AddComponent<ParticleSystem>();
        var body = Child(go, "spawner");
        var spawner = go.AddComponent<EnemySpawner>();
        typeof(EnemySpawner).GetField("spawnerObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(spawner, body);
        return go;
    }

    /// <summary>A 5×5 land prefab (land and wall tilemaps), as the lands of B2.</summary>
    static LandInfoBasic Land()
    {
        var prefab = Engine.Prefab("land_grass_0");
        var wall = Child(prefab, "wall").AddComponent<UnityEngine.Tilemaps.Tilemap>();
        var landGo = Child(prefab, "land");
        landGo.layer = 9;
        var land = landGo.AddComponent<UnityEngine.Tilemaps.Tilemap>();
        landGo.AddComponent<UnityEngine.Tilemaps.TilemapRenderer>();
        var tile = ScriptableObject.CreateInstance<UnityEngine.Tilemaps.Tile>();
        for (var x = -2; x <= 2; x++)
            for (var y = -2; y <= 2; y++)
            {
                land.SetTile(new Vector3Int(x, y, 0), tile);
                wall.SetTile(new Vector3Int(x, y, 0), tile);
            }
        prefab.AddComponent<LandObstacles>();
        Engine.RegisterAsset("Assets/Prefabs/Res/Lands/grass/land_grass_0.prefab", prefab);
        return prefab.AddComponent<LandInfoBasic>();
    }

    static UINextWavePanel Panel(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var panel = go.AddComponent<UINextWavePanel>();
        panel.bActive = true;                          // shown in battle
        return panel;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
