using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// B16 win a level: the last enemy of the last wave dies -> WaveManager.HandleEnemyDie -> OnClearAllEnemy ->
// SceneManagerTowerDefense.GameOver(true): mission passed, stars counted into the best clear record, first-clear reward.
[Collection("Engine")]
public class BattleBGameOverTests
{
    // The level as it stands once set up (B1 builds it; that Start is not under test here).
    class LevelInPlay : SceneManagerTowerDefense
    {
        public LevelInPlay() { bfRwdMultiplier = 1; expectedClearMinutes = 2; }
        protected override void Start() { }
    }

    [Fact]
    public void LastEnemyDyingWinsTheLevelAndSavesAStarredClearRecord()
    {
        BattleBFixture.Managers();
        BattleBFixture.LocalPlayer();
        new GameObject("BuildManager").AddComponent<BuildManager>();
        new GameObject("LandManager").AddComponent<LandManager>();
        var wm = new GameObject("WaveManager").AddComponent<WaveManager>();
        var mm = new GameObject("MissionManager").AddComponent<MissionManager>();
        var am = new GameObject("AdvanceManager").AddComponent<AdvanceManager>();
        new GameObject("TeamManager").AddComponent<TeamManager>();
        new GameObject("SkillManager").AddComponent<SkillManager>();
        new GameObject("CurseManager").AddComponent<CurseManager>();
        new GameObject("NpcManager").AddComponent<NpcManager>();
        new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.AddComponent<HightlightPerformance>();
        var highlight = Engine.Prefab("HightlightPerformance");
        highlight.AddComponent<RectTransform>();
        Engine.RegisterAsset("Assets/Prefabs/Res/Lands/graphy/HightlightPerformance.prefab", highlight);
        var detail = new GameObject("DetailController").AddComponent<DetailController>();
        detail.uiCanvas = new GameObject("UICanvas", typeof(RectTransform)).AddComponent<Canvas>();
        detail.enabled = false;
        BattleBFixture.Buffs();
        var home = BattleBFixture.Prefab("HomeBase");
        home.AddComponent<BoxCollider2D>();
        var hp = home.AddComponent<HPComponent>();
        hp.MaxHP = 100;
        hp.bHideSlider = true;
        var hb = home.AddComponent<HomeBaseController>();
        hb.enabled = false;
        hb.LeakEnemy.Add(EPropId.none);        // one enemy got through earlier: the no-leak star is lost
        hb.LvSettingDict[HomeBaseController.HomeBaseLevel.lv1] = new() { LvDowngradeTo = HomeBaseController.HomeBaseLevel.none, LvRepairTo = HomeBaseController.HomeBaseLevel.none };
        home.SetActive(true);
        var preset = ScriptableObject.CreateInstance<LevelWaveEnemyPreset>();
        preset.waveEnemyInfoList.Add(new WaveManager.FEnemyWaveInfo());
        var levelGo = BattleBFixture.Prefab("Level_0");
        var level = levelGo.AddComponent<LevelInPlay>();
        level.LevelWaveEnemyDict[1] = new List<LevelWaveEnemyPreset> { preset };
        am.encounterAdvanceSceneManagerDict[0] = new List<SceneManagerTowerDefense> { level };
        am.encounterAdvanceSceneManagerPathDict[0] = new List<string>();
        am.encounterStarRequirementList.Add(new List<StarRequirement> { new GameClearStarRequirement(), new LeakEnemyStarRequirement(), new GameTimeStarRequirement { requireGameTime = 1 } });
        am.encounterClearRewardList.Add(new FPropNum { id = EPropId.misc_birdfood, num = 50 });
        var mission = new FMission { advance = 0, lv = 1, missionType = EMissionType.encounter, selectedSceneManagerIndex = 0, selectedLevelPresetIndex = 0 };
        mission.waveData.Add(new FMission.WaveEnemyData { totalEnemyNum = 1, spawnInfo = new WaveManager.FSpawnInfo() });
        mm.AvailMissionList.Clear();                 // this run's missions only (a save of earlier runs may be loaded)
        mm.AvailMissionList.Add(mission);
        level.currentMission = mission;
        GameManager.Instance.SceneManager_TD = level;
        levelGo.SetActive(true);
        UIManager.Instance.UINextWavePanel = Panel<UINextWavePanel>();
        var enemy = BattleBFixture.Unit("enemy", 100).transform;
        wm.WaveCount = 1;
        wm.EnemyWaveDict[enemy] = 1;
        Engine.Step(1);

        var food = SdkManager.Player.GetValue(EPropId.misc_birdfood);
        wm.HandleEnemyDie(enemy);
        Engine.Step(120);
        Assert.True(level.bGameOver);
        Assert.True(mission.bPassed);
        var record = Assert.Single(mm.BestAdvanceClearInfoDict[0]);
        Assert.Equal(new List<int> { 0, 2 }, record.satisfiedStar);
        Assert.True(record.bFirstClearRecord);
        // 20 a minute x 2 minutes, +15% for a fast clear; + 50 first-clear reward of encounter 0 (server table AdvPassedReward)
        Assert.Equal(food + 46 + 50, SdkManager.Player.GetValue(EPropId.misc_birdfood));
    }

    static T Panel<T>() where T : Component
    {
        var go = BattleBFixture.Prefab(typeof(T).Name);
        go.AddComponent<RectTransform>();
        var panel = go.AddComponent<T>();
        go.SetActive(true);
        return panel;
    }
}
