/*
 * Turns gameplay events and saved-data changes into achievement counters held by AchieveManager.
 * AddTdDelegate and AddDelegate attach static handlers to manager singletons and shop events, and
 * each detaches first so that repeated calls don't stack subscriptions. RemoveTdDelegate and
 * RemoveDelegate undo the attachment. OnValueSave is the path for persisted data: the saved key
 * picks which Check or Calculate routine recounts state from the owning manager and writes the
 * result into an achievement property. Enemy deaths and game over increment counters directly.
 * Most routines return early when their manager singleton or its collection is absent, which
 * leaves the achievement value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BraroNia.Services.Core;
using Extensions;
using Framework.Language;
using Managers.Base;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Pool;

/// <summary>
/// Holds no state of its own; every counter it touches is a property on AchieveManager, so these
/// methods can run in any order without sharing data here.
/// </summary>
public static class ValueListener
{
    public static void AddDelegate()
    {
        // Detaching first keeps a second AddDelegate call from registering each handler twice,
        // which would double every counter increment. Removing a handler that was never added
        // leaves the event unchanged.
        RemoveDelegate();
        // Each singleton subscription is guarded because the manager may not exist in the current
        // scene. The shop events below are static and need no instance.
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance.OnTeardownBuilding += OnTeardownBuilding;
        }

        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission += OnGenerateMission;
        }

        if (SkillManager.Instance != null)
        {
            SkillManager.Instance.OnSkillBegin += OnSkillBegin;
        }

        if (PlayerController.Instance != null)
        {
            PlayerController.Instance.OnCostCoin += OnCostCoin;
        }

        if (TaskManager.Instance != null)
        {
            TaskManager.Instance.OnDailyTaskGetReward += OnDailyTaskGetReward;
        }

        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnEnemyDie += OnEnemyDie;
            // Regular and special enemy deaths go to the same handler, so a boss counts the same
            // way whichever event reports it.
            WaveManager.Instance.OnSpecialEnemyDie += OnEnemyDie;
        }

        TreasureBuffShop.OnGetTreasure += OnGetTreasure;
        MajorShop.OnGetCard += OnGetCard;
        EnchantShop.OnEnchantCard += OnEnchantCard;
    }

    /// <summary>
    /// Detaches only from the singletons that exist when it is called. Because the shop events are
    /// static, they are always detached.
    /// </summary>
    public static void RemoveDelegate()
    {
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance.OnTeardownBuilding -= OnTeardownBuilding;
        }

        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission -= OnGenerateMission;
        }

        if (SkillManager.Instance != null)
        {
            SkillManager.Instance.OnSkillBegin -= OnSkillBegin;
        }

        if (PlayerController.Instance != null)
        {
            PlayerController.Instance.OnCostCoin -= OnCostCoin;
        }

        if (TaskManager.Instance != null)
        {
            TaskManager.Instance.OnDailyTaskGetReward -= OnDailyTaskGetReward;
        }

        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnEnemyDie -= OnEnemyDie;
            WaveManager.Instance.OnSpecialEnemyDie -= OnEnemyDie;
        }

        TreasureBuffShop.OnGetTreasure -= OnGetTreasure;
        MajorShop.OnGetCard -= OnGetCard;
        EnchantShop.OnEnchantCard -= OnEnchantCard;
    }

    public static void AddTdDelegate()
    {
        // Detaches the scene-specific handlers before attaching them again, which keeps the
        // subscription count at one after repeated calls.
        RemoveTdDelegate();
        // The null-conditional operator lets a missing GameManager or a missing tower-defense
        // scene manager skip these subscriptions without throwing, while the general handlers are
        // still attached below.
        if (GameManager.Instance?.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnRecruitMercenary += OnRecruitMercenary;
            GameManager.Instance.SceneManager_TD.OnUseInstallation += OnUseInstallation;
            GameManager.Instance.SceneManager_TD.OnGameOver += OnGameOver;
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance += OnClearWaveOfInfinityAdvance;
        }

        AddDelegate();
    }

    /// <summary>
    /// Detaches only the tower-defense scene events. The general handlers stay attached until
    /// RemoveDelegate is called separately.
    /// </summary>
    public static void RemoveTdDelegate()
    {
        if (GameManager.Instance?.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnRecruitMercenary -= OnRecruitMercenary;
            GameManager.Instance.SceneManager_TD.OnUseInstallation -= OnUseInstallation;
            GameManager.Instance.SceneManager_TD.OnGameOver -= OnGameOver;
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance -= OnClearWaveOfInfinityAdvance;
        }
    }

    static void OnUseInstallation(EPropId id)
    {
    }

    static void OnRecruitMercenary()
    {
    }

    static void OnGameOver(bool gameClear)
    {
        // A run that ends with exactly 1 heart counts as a low-heart pass whether or not the game
        // was cleared. For example, Heart 1 adds one to the counter, while Heart 2 or Heart 0 adds
        // nothing. The Unity boolean check also treats a destroyed controller as absent.
        if (HomeBaseController.Instance && HomeBaseController.Instance.Heart == 1)
        {
            AchieveManager.lowHeartPassed.Value++;
        }

        // The outcome is forwarded after the achievement check, on every game over.
        ES3SingletonClass<MissionStoryManager>.instance.GameOver(gameClear);
    }

    static void OnGetTreasure()
    {
    }

    static void OnTeardownBuilding()
    {
    }

    static void OnSkillBegin(PlayerSkill skill)
    {
    }

    static void OnGenerateMission()
    {
    }

    static void OnGetCard()
    {
    }

    static void OnEnchantCard()
    {
    }

    static void OnCostCoin(int value)
    {
    }

    static void OnClearWaveOfInfinityAdvance(Vector2Int pair)
    {
    }

    static void OnDailyTaskGetReward()
    {
    }
    
    static void OnEnemyDie(Transform tf)
    {
        // Dying objects that have no Prop component are ignored. Ids that match no case fall out
        // of the switch without touching any counter.
        if (tf.TryGetComponent(out Prop prop))
        {
            switch (prop.id)
            {
                // Both ids advance the same desert-god counter.
                case EPropId.nsv_set:
                case EPropId.nenm_set:
                    AchieveManager.defeatDesertGodTimes.Value++;
                    break;
                // 一级 Boss
                case EPropId.benm_sea_shark:
                case EPropId.benm_sea_chestFish:
                case EPropId.benm_sea_octopus:
                case EPropId.benm_sea_walrus:
                case EPropId.benm_desert_vulpesZ:
                case EPropId.benm_snowfield_sheep:
                case EPropId.benm_snowfield_sheepKiller:
                case EPropId.benm_snowfield_sheepQueen:
                case EPropId.benm_desert_doctor:
                case EPropId.benm_desert_doctormachine:
                case EPropId.benm_desert_cactus:
                case EPropId.benm_swamp_crocodiles:
                case EPropId.benm_swamp_frogBride:
                case EPropId.benm_swamp_mudMon:
                    // Each first-tier boss listed above adds one to a single shared counter,
                    // whichever stage it belongs to.
                    AchieveManager.defeatBossTimes.Value++;
                    break;
                // 二级 Boss
                case EPropId.mt_pirateBoat:
                    AchieveManager.defeatPirateTimes.Value++;
                    break;
            }
        }
    }

    #region 成就触发相关
    public static void OnDictionaryChanged<TK, TV>(
        DictionaryEventType eventType,
        string id,
        Dictionary<TK, TV> dictionary,
        TK key = default,
        TV value = default,
        TV oldValue = default
    )
    {
        // The path joins the dictionary id and the key with a dot; for id "TeamInfoDict" and key 3
        // it is "TeamInfoDict.3".
        var jsonPath = $"{id}.{key}";
        var message = $"[{jsonPath}] : {oldValue} -> {value}";

        var enableDebug = ValueDebug.monoDictSyncDebug;
    }

    public static void OnValueChanged<T>(string id, T value, T oldValue)
    {
        // Logs only when the debug flag is on, in the form "[id] : old -> new".
        if (ValueDebug.monoSyncDebug) Debug.Log($"[{id}] : {oldValue} -> {value}");
    }

    /// <summary>
    /// 计算建筑数量
    /// </summary>
    static void CalculateBuildingCount()
    {
    }

    public static void OnValueSave<T>(string key, T value)
    {
        // Saves that happen outside play mode trigger no recounts.
        if (!Application.isPlaying)
        {
            return;
        }

        // Key names must match exactly. A key not listed here triggers nothing in the switch,
        // though the prefix check below can still run.
        switch (key)
        {
            case "TreasureUnlockDict":
                CalculateTreasureCount();
                break;
            case "CampBuildingList":
                CalculateCampBuildingCount();
                break;
            case "TeamInfoDict":
                CheckTeamUnlock();
                CheckTeamLevel();
                CheckTeamSkin();
                break;
            case "LockManager":
                CheckInfinityUnlock();
                break;
            case "PlayerUpgradeDict":
                CheckPlayerUpgradeUnlock();
                break;
            // Installation data affects two achievements, so both the upgrade recount and the
            // enemy and installation recount run.
            case "InstallationDict":
                CheckPlayerUpgradeUnlock();
                CheckUnlockInstallationTd();
                break;
            case "UnlockedNPC":
                CheckUnlockedNpc();
                break;
            case "UnlockedEnemyList":
                CheckUnlockEnemy();
                break;
            case "UnlockedBtSvList":
                CheckUnlockInstallationTd();
                break;
            case "CampSceneUnlockDict":
                CheckUnlockCampScene();
                break;
            case "BestMissionInfoDict":
                CheckPrefectAdvance();
                break;
            case "BestInfinityAdClearInfoDict":
                CheckInfinityAdvance();
                break;
        }

        // Runs after the switch and independently of it: any key that begins with "Task" triggers
        // the main-task check.
        if (key.StartsWith("Task"))
        {
            CheckMainTask();
        }
    }

    static void CheckUnlockCampScene()
    {
        if (DecorationManager.Instance == null || DecorationManager.Instance.CampSceneList == null)
        {
            return;
        }

        // The count is recomputed from scratch and overwrites the property. For example, 3
        // unlocked scenes out of 5 set the value to 3.
        var cnt = 0;
        foreach (var campScene in DecorationManager.Instance.CampSceneList)
        {
            if (campScene.bUnlocked)
            {
                cnt++;
            }
        }

        AchieveManager.campScene.Value = cnt;
    }

    public static void CheckInfinityAdvance()
    {
        if (AdvanceManager.Instance == null)
        {
            return;
        }

        var clearInfoDict = MissionManager.Instance.BestInfinityAdClearInfoDict;
        if (clearInfoDict == null || clearInfoDict.Count == 0)
        {
            return;
        }

        // Integer division maps keys 8 through 11 to 2, so this selects the four levels in that
        // band.
        var advances = clearInfoDict.Where(t => t.Key / 4 == 2).ToList();
        // Dictionary keys are unique, so a count of 4 means all four levels have records. The
        // value is then the weakest level's best wave; for best waves 30, 25, 40 and 28 it is 25.
        if (advances.Count == 4)
        {
            AchieveManager.infinityBattle.Value = advances.Min(t => t.Value.Max(info => info.clearedWave));
        }

        foreach (var (level, infos) in clearInfoDict)
        {
            if (level / 4 != 2)
            {
                continue;
            }

            // The stage is read from the first scene manager that LazyGet returns for this level,
            // which receives the level's path from the path dictionary.
            var stage = AdvanceManager.Instance.InfinityAdvanceSceneManagerDict
                .LazyGet<SceneManagerTowerDefense>(level,
                    AdvanceManager.Instance.infinityAdvanceSceneManagerPathDict[level])[0].thisStage;
            foreach (var info in infos)
            {
                foreach (var teamId in info.pickedTeams)
                {
                    var property = AchieveManager.teamInfinity[teamId][stage];
                    // Keeps the highest wave seen for each team on this stage, so a weaker record
                    // never lowers it.
                    property.Value = Mathf.Max(property.Value, info.clearedWave);
                }
            }
        }

        // Unlike the loops above, this one covers every level, not only keys 8 through 11.
        foreach (var (level, infos) in clearInfoDict)
        {
            foreach (var info in infos)
            {
                if (info.clearedWave < AdvanceManager.kInfinityUnlockWave)
                {
                    continue;
                }

                // The next tier is four levels above; for example, level 5 yields the enum value
                // 9.
                var unlockLv = (EInfinityAdvanceLv)(level + 4);
                // Skips levels past Lv11 and levels the player already owns.
                if (unlockLv <= EInfinityAdvanceLv.Lv11 && !SdkManager.Player.Exist(unlockLv))
                {
                    UnlockInfinityAdvance(unlockLv);
                }
            }
        }
    }

    public static void UnlockInfinityAdvance(EInfinityAdvanceLv unlockInfinityAdv)
    {
        // The request is asynchronous, so the unlock message appears only after the server result
        // arrives.
        SdkManager.UnlockInfinityAdvance(new ItemOperateRequest("unlockInfinityAdvance"), unlockInfinityAdv)
            .Subscribe(result =>
            {
                if (!result.IsOk())
                {
                    // The retry action calls this method again with the same level, which sends a
                    // fresh request.
                    DialogController.ShowLostConnectRetryDialog(() => UnlockInfinityAdvance(unlockInfinityAdv));
                    return;
                }

                UIManager.Instance.ShowInfo(Lang.T("UI/Mission/UnlockInfinityAdvance", "已解锁新无尽关卡"), null);
            });
    }

    static void CheckPrefectAdvance()
    {
        if (MissionManager.Instance == null)
        {
            return;
        }

        // Counts advance levels that have at least one record with all 3 stars satisfied. For
        // example, with three levels whose best star counts are 3, 2 and 3, the value is 2.
        var cnt = 0;
        foreach (var kvp in MissionManager.Instance.BestAdvanceClearInfoDict)
        {
            cnt += kvp.Value.Any(info => info.satisfiedStar.Count == 3) ? 1 : 0;
        }

        AchieveManager.perfectAdvance.Value = cnt;

        // For each tracked team, counts the advance levels in which any record used that team. The
        // shared counter is reset for every team.
        foreach (var (teamId, property) in AchieveManager.teamAdvance)
        {
            cnt = 0;
            foreach (var kvp in MissionManager.Instance.BestAdvanceClearInfoDict)
            {
                cnt += kvp.Value.Any(info => info.pickedTeams.Contains(teamId)) ? 1 : 0;
            }

            property.Value = cnt;
        }
    }

    /// <summary>
    /// 计算字典数量
    /// </summary>
    static void CalculateTreasureCount()
    {
        // The Unity boolean check also treats a destroyed BuffManager as absent.
        if (!BuffManager.Instance)
        {
            return;
        }

        // Counts the entries marked unlocked and overwrites the property. Locked entries add zero.
        var cnt = 0;
        foreach (var (_, unlocked) in BuffManager.Instance.TreasureUnlockDict)
        {
            cnt += unlocked ? 1 : 0;
        }

        AchieveManager.treasureUnlock.Value = cnt;
    }

    static void CalculateCampBuildingCount()
    {
        if (!GameManager.Instance)
        {
            return;
        }

        if (!GameManager.Instance.SceneManager_CMP)
        {
            return;
        }
    }

    static void CheckUnlockedNpc()
    {
        if (!(NpcManager.Instance != null) || NpcManager.Instance.UnlockedNPC == null)
        {
            return;
        }

        // The value is the size of the unlocked-NPC collection, recomputed on every save.
        AchieveManager.npcUnlock.Value = NpcManager.Instance.UnlockedNPC.Count;
    }

    static void CheckUnlockEnemy()
    {
        // Enemy and installation saves both route to CountScholar, so either one triggers a full
        // recount.
        CountScholar();
    }

    static void CheckUnlockInstallationTd()
    {
        CountScholar();
    }
    
    /// <summary>
    /// Groups unlocked enemies by stage in pooled collections, writes the per-stage counts into
    /// enemyUnlock, and then returns every pooled list and dictionary.
    /// </summary>
    static void CountScholar()
    {
        if (MissionManager.Instance == null || MissionManager.Instance.UnlockedEnemyList == null)
        {
            return;
        }

        if (CraftManager.Instance == null || CraftManager.Instance.InstallationDatasDict == null)
        {
            return;
        }

        // 计数已经解锁的敌人种类
        var unlockedEnemyCount = CollectionPool<Dictionary<EStage, List<EPropId>>,
            KeyValuePair<EStage, List<EPropId>>>.Get();
        foreach (var enemyId in MissionManager.Instance.UnlockedEnemyList)
        {
            var stage = PropManager.GetEnemyInStage(enemyId);
            // Enemies that belong to no stage are never counted.
            if (stage == EStage.none)
            {
                continue;
            }

            // The locked-stage filter applies only when StageManager exists. Without it, enemies
            // from every stage are counted.
            if (StageManager.Instance != null)
            {
                if (!StageManager.Instance.UnlockedStage.Contains(stage))
                {
                    continue;
                }
            }

            // The id is appended without a membership check, so an id repeated in
            // UnlockedEnemyList is counted twice.
            if (unlockedEnemyCount.ContainsKey(stage))
            {
                unlockedEnemyCount[stage].Add(enemyId);
                continue;
            }

            // A pooled list is taken the first time each stage is seen and is released in the
            // cleanup below.
            var l = ListPool<EPropId>.Get();
            l.Add(enemyId);
            unlockedEnemyCount.Add(stage, l);
        }

        // 计数安装物种类
        var maxEnemyTypes = CollectionPool<Dictionary<EStage, List<EPropId>>,
            KeyValuePair<EStage, List<EPropId>>>.Get();
        foreach (var kvp in CraftManager.Instance.InstallationDatasDict)
        {
            // Installations tagged for all stages pass regardless of unlock state. Others need
            // their stage unlocked when StageManager exists.
            if (kvp.Value.stage != EStage.all && StageManager.Instance != null &&
                !StageManager.Instance.UnlockedStage.Contains(kvp.Value.stage))
            {
                continue;
            }

            var l = ListPool<EPropId>.Get();
            maxEnemyTypes.AddOrDiscard(kvp.Value.stage, l);
            maxEnemyTypes[kvp.Value.stage].AddNew(kvp.Key);
        }

        foreach (var (stage, value) in AchieveManager.enemyUnlock)
        {
            // Stages with no unlocked enemies are set to 0, so stale counts from an earlier save
            // are cleared.
            value.Value = unlockedEnemyCount.ContainsKey(stage) ? unlockedEnemyCount[stage].Count : 0;
        }

        // 释放资源
        foreach (var (_, list) in unlockedEnemyCount)
        {
            // The lists must go back before their dictionary, because releasing a pooled
            // collection clears it and would drop the references to these lists.
            ListPool<EPropId>.Release(list);
        }

        CollectionPool<Dictionary<EStage, List<EPropId>>, KeyValuePair<EStage, List<EPropId>>>.Release(
            unlockedEnemyCount);

        foreach (var (_, list) in maxEnemyTypes)
        {
            ListPool<EPropId>.Release(list);
        }

        CollectionPool<Dictionary<EStage, List<EPropId>>, KeyValuePair<EStage, List<EPropId>>>.Release(maxEnemyTypes);
    }

    static void CheckTeamSkin()
    {
        if (!TeamManager.Instance)
        {
            return;
        }

        if (TeamManager.Instance.TeamInfoDict == null)
        {
            return;
        }

        var cnt = 0;
        // Counts the extra skins beyond one per team, skipping the none id. For example, a team
        // with 3 skins adds 2, and a team with an empty list (-1) adds nothing.
        foreach (var (teamId, info) in TeamManager.Instance.TeamInfoDict)
        {
            if (teamId == ETeamId.none)
            {
                continue;
            }
            var skinCount = info.skinList.Count - 1;
            if (skinCount >= 1)
            {
                cnt += skinCount;
            }
        }

        AchieveManager.teamSkin.Value = cnt;
    }

    static void CheckTeamLevel()
    {
        if (!TeamManager.Instance)
        {
            return;
        }

        if (TeamManager.Instance.TeamInfoDict == null)
        {
            return;
        }

        var maxLv = int.MinValue;
        var minLv = int.MaxValue;
        foreach (var (teamId, info) in TeamManager.Instance.TeamInfoDict)
        {
            if (teamId == ETeamId.none)
            {
                continue;
            }

            var s = teamId.ToString();
            // Teams with no card levels are skipped, which keeps their previous tier.
            if (info.cardLvDict.Count == 0)
            {
                continue;
            }

            var localMaxLv = int.MinValue;
            var localMinLv = int.MaxValue;
            foreach (var nt in info.cardLvDict.Values)
            {
                localMaxLv = Mathf.Max(localMaxLv, nt.Value);
                localMinLv = Mathf.Min(localMinLv, nt.Value);
            }

            maxLv = Mathf.Max(maxLv, localMaxLv);
            minLv = Mathf.Min(minLv, localMinLv);

            var count10 = 0;
            foreach (var kvp in info.cardLvDict)
            {
                count10 += kvp.Value.Value >= 10 ? 1 : 0;
            }

            // Tiers are tested from highest to lowest: at least 8 cards at level 10 or above give
            // tier 3, at least 6 cards at level 6 give tier 2, and at least 4 cards at level 4
            // give tier 1. For example, 7 cards at 10 and 1 at 5 fail tier 3 but reach tier 2. If
            // no threshold is met, the tier is left unchanged rather than reset.
            if (count10 >= 8)
            {
                AchieveManager.teamLevel[teamId].Value = 3;
            }
            else
            {
                var count5 = 0;
                foreach (var kvp in info.cardLvDict)
                {
                    count5 += kvp.Value.Value >= 6 ? 1 : 0;
                }

                if (count5 >= 6)
                {
                    AchieveManager.teamLevel[teamId].Value = 2;
                }
                else
                {
                    var count2 = 0;
                    foreach (var kvp in info.cardLvDict)
                    {
                        count2 += kvp.Value.Value >= 4 ? 1 : 0;
                    }

                    if (count2 >= 4)
                    {
                        AchieveManager.teamLevel[teamId].Value = 1;
                    }
                }
            }
        }
    }

    static void CheckTeamUnlock()
    {
        if (!TeamManager.Instance)
        {
            return;
        }

        if (TeamManager.Instance.TeamPresetDict == null)
        {
            return;
        }

        if (TeamManager.Instance.TeamInfoDict == null)
        {
            return;
        }

        var infoDict = CollectionPool<Dictionary<ETeamId, int>, KeyValuePair<ETeamId, int>>.Get();
        // Presets are skipped when they are null, when their team is missing from TeamInfoDict, or
        // when they belong to the none id.
        foreach (var kv in TeamManager.Instance.TeamPresetDict)
        {
            var teamId = kv.Key;
            var preset = kv.Value;
            if (preset == null)
            {
                continue;
            }

            if (!TeamManager.Instance.TeamInfoDict.ContainsKey(teamId))
            {
                continue;
            }

            if (teamId == ETeamId.none)
            {
                continue;
            }

            var count = preset.cards.Count;
            infoDict.Add(teamId, count);
            var s = teamId.ToString();
        }

        var sum = 0;
        foreach (var i in infoDict.Values)
        {
            sum += i;
        }

        // The pooled dictionary goes back to the pool once its values have been summed.
        CollectionPool<Dictionary<ETeamId, int>, KeyValuePair<ETeamId, int>>.Release(infoDict);
    }

    static void CheckPlayerUpgradeUnlock()
    {
        if (!(CraftManager.Instance != null) || CraftManager.Instance.PlayerUpgradeDataDict == null)
        {
            return;
        }

        if (CraftManager.Instance.InstallationDatasDict == null)
        {
            return;
        }

        var cnt = 0;
        foreach (var (_, fpud) in CraftManager.Instance.PlayerUpgradeDataDict)
        {
            cnt += fpud.lv < fpud.upgradeInfoEachLv.Count ? 0 : 1;
        }

        cnt = 0;
        foreach (var (_, fid) in CraftManager.Instance.InstallationDatasDict)
        {
            cnt += fid.lv < fid.upgradeInfoEachLv.Count ? 0 : 1;
        }

        cnt = 0;
        // An installation counts as fully upgraded once its level is at least the number of
        // per-level upgrade entries; for example, level 5 with 5 entries counts.
        foreach (var (_, fid) in CraftManager.Instance.InstallationDatasDict)
        {
            cnt += fid.lv < fid.upgradeInfoEachLv.Count ? 0 : 1;
        }

        // Only the installation tally reaches the achievement.
        AchieveManager.installationFullLevel.Value = cnt;
    }

    static void CheckMainTask()
    {
        if (!(TaskManager.Instance != null) || TaskManager.Instance.allTasks == null)
        {
            return;
        }

        var cnt = 0;
        foreach (var taskArr in TaskManager.Instance.allTasks)
        {
            // A task group counts when every task in it has its rewards collected. An empty group
            // stays valid and counts.
            var isAllValid = true;
            foreach (var task in taskArr)
            {
                if (!task.bGotRewards)
                {
                    isAllValid = false;
                    break;
                }
            }

            if (!isAllValid)
            {
                // Counting stops at the first unfinished group, so only groups completed in
                // sequence from the start count. For example, done, done, unfinished, done gives
                // 2.
                break;
            }

            cnt++;
        }
    }

    private static void CheckInfinityUnlock()
    {
    }

    #endregion
}
