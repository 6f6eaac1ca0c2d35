/*
 * Each class here is a daily-task target that tracks progress toward targetValue in
 * TargetProgress. Event-counting targets subscribe a listener in AddDelegate and remove it in
 * RemoveDelegate, and the listener raises TargetProgress as the game reports actions. Snapshot
 * targets also override IsTargetAchieve to recount from manager state before returning the base
 * result. That recount raises progress only when the new count is higher, so counts from events
 * and from rescans combine without lowering progress. AddDelegate and RemoveDelegate use matching
 * checks, so the handler added is the one later removed.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MPack;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Progress is the highest wave cleared in any infinity advance that passes two filters. An empty
/// targetAdvance means every advance counts, and ETeamId.none means any team counts.
/// </summary>
public class ClearCertainInfinityTargetWaves : TaskTarget
{
    [SerializeField]
    private List<int> _targetAdvance;
    /// <summary>
    /// Creates the list on first access, so a serialized null reads as an empty list, which means
    /// "no advance filter".
    /// </summary>
    public List<int> targetAdvance => _targetAdvance ??= new List<int>();
    public ETeamId targetTeam = ETeamId.none;

    public override bool IsTargetAchieve()
    {
        // The rescan runs only while the goal is unmet and only when SceneManager_CMP is present;
        // in every other case the stored progress is passed to the base check unchanged.
        if (TargetProgress < targetValue)
        {
            if (GameManager.Instance.SceneManager_CMP)
            {
                int wave = 0;

                GameManager.Instance.LoadBestAdvanceClearInfo();
                // Keys are advance ids. Each value is a collection of clear records, and the
                // advance counts if any record picked targetTeam. The wave taken is the highest
                // clearedWave among all of that advance's records.
                foreach (var missions in MissionManager.Instance.BestInfinityAdClearInfoDict)
                {
                    if (targetAdvance.Count > 0 && !targetAdvance.Contains(missions.Key)) continue;
                    if (targetTeam != ETeamId.none && !missions.Value.Any(info => info.pickedTeams.Contains(targetTeam))) continue;
                    if (wave < missions.Value.Max(info => info.clearedWave))
                    {
                        wave = missions.Value.Max(info => info.clearedWave);
                    }
                }

                // Second pass, over per-advance infinity data. LoadSelectedTeam runs before the
                // team check on the next lines, so TeamManager's SelectedTeams is read after the
                // selection for advance kv.Key is loaded.
                foreach (var kv in AdvanceManager.Instance.InfinityAdvanceSceneManagerDict)
                {
                    if (targetAdvance.Count > 0 && !targetAdvance.Contains(kv.Key)) continue;
                    GameManager.Instance.LoadSelectedTeam(EMissionType.infinity, kv.Key);
                    var data = GameManager.Instance.LoadInfinityData(kv.Key);
                    if (targetTeam != ETeamId.none && !TeamManager.Instance.SelectedTeams.Contains(targetTeam)) continue;
                    // Null data and a clearedWave of 0 are skipped, so wave keeps the best value
                    // from the first pass.
                    if (data != null && data.clearedWave > 0 && wave < data.clearedWave)
                    {
                        wave = data.clearedWave;
                    }
                }

                // Progress only moves up. A lower best wave found later never undoes a higher one
                // already reached.
                if (wave > TargetProgress)
                {
                    TargetProgress = wave;
                }
                
            }
        }
        return base.IsTargetAchieve();
    }
    
    /// <summary>
    /// Subscribes only if the TD scene manager exists when this runs. If it does not, wave clears
    /// are picked up only by the rescan in IsTargetAchieve.
    /// </summary>
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance += ClearInfinityWaveOfAdvanceListener;
        }
    }

    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance -= ClearInfinityWaveOfAdvanceListener;
        }
    }

    /// <summary>
    /// adWave.x is compared with the advance ids and adWave.y with progress. For example, with
    /// targetAdvance [3] and progress 10, the event (3, 12) sets progress to 12, while (5, 20) is
    /// ignored.
    /// </summary>
    void ClearInfinityWaveOfAdvanceListener(Vector2Int adWave)
    {
        if (targetAdvance.Count > 0 && !targetAdvance.Contains(adWave.x)) return;
        if (targetTeam != ETeamId.none && !TeamManager.Instance.SelectedTeams.Contains(targetTeam)) return;
        if (adWave.y > TargetProgress)
        {
            TargetProgress = adWave.y;
        }
    }
}


/// <summary>
/// Progress is the sum of every card level across all teams. For example, one team with cards at
/// levels 2 and 3 and another with one card at 1 gives 6.
/// </summary>
public class UpgradeCardInTrainCampTargetTimes : TaskTarget
    {
        public override bool IsTargetAchieve()
        {
            if (TargetProgress < targetValue)
            {
                var count = 0;
                foreach (var (eTeamId, fTeamInfo) in TeamManager.Instance.TeamInfoDict)
                {
                    foreach (var (ePropId, intNotifier) in fTeamInfo.cardLvDict)
                    {
                        count += intNotifier.Value;
                    }
                }

                if (count > TargetProgress)
                {
                    TargetProgress = count;
                }
            }
            
            return base.IsTargetAchieve();
        }

        public override void AddDelegate()
        {
            // TrainCamp.OnUpgrade is a static event, so it is subscribed without an instance
            // check.
            TrainCamp.OnUpgrade += UpgradeListener;
        }

        public override void RemoveDelegate()
        {
            TrainCamp.OnUpgrade -= UpgradeListener;
        }


        /// <summary>
        /// Adds one per upgrade between rescans. The next IsTargetAchieve recomputes the sum and
        /// raises progress only if that sum is higher.
        /// </summary>
        void UpgradeListener(ETeamId teamId, EPropId propId)
        {
            TargetProgress++;
        }
    }

/// <summary>
/// Sums the levels of player upgrades, installation upgrades, or both, depending on the two flags.
/// With both flags false, the count stays 0 and no listener is added.
/// </summary>
public class UpgradeInResearchHouseCampTargetTimes : TaskTarget
{
    public bool bPlayerUpgrade;
    public bool bInstallationUpgrade;
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue && CraftManager.Instance != null)
        {
            var count = 0;
            if (bPlayerUpgrade)
            {
                foreach (var data in CraftManager.Instance.PlayerUpgradeDataDict.Values)
                {
                    count += data.lv;
                }
            }
            
            if (bInstallationUpgrade)
            {
                foreach (var data in CraftManager.Instance.InstallationDatasDict.Values)
                {
                    count += data.lv;
                }
            }
            

            if (count > TargetProgress)
            {
                TargetProgress = count;
            }
        }
        
        return base.IsTargetAchieve();
    }

    /// <summary>
    /// The flags must not change between AddDelegate and RemoveDelegate. If they did, the matching
    /// -= would be skipped and the handler would stay on the static event.
    /// </summary>
    public override void AddDelegate()
    {
        if (bPlayerUpgrade)
        {
            ResearchHouse.OnPlayerUpgrade += UpgradeListener;
        }
        if (bInstallationUpgrade)
        {
            ResearchHouse.OnInstallationUpgrade += InstallationUpgradeListener;
        }
        
    }

    public override void RemoveDelegate()
    {
        if (bPlayerUpgrade)
        {
            ResearchHouse.OnPlayerUpgrade -= UpgradeListener;
        }
        if (bInstallationUpgrade)
        {
            ResearchHouse.OnInstallationUpgrade -= InstallationUpgradeListener;
        }
        
    }


    void UpgradeListener(PlayerUpgradeData id)
    {
        TargetProgress++;
    }
    void InstallationUpgradeListener(InstallationData data)
    {
        TargetProgress++;
    }
}
/// <summary>
/// Progress is the number of cards, across all teams, whose level is at least cardUpgradeLevel.
/// </summary>
public class HasTargetNumberCardsOfCertainUgLv : TaskTarget
{
    public int cardUpgradeLevel;
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            int count = 0;
            foreach (var (eTeamId, fTeamInfo) in TeamManager.Instance.TeamInfoDict)
            {
                
                foreach (var (propId, intNotifier) in fTeamInfo.cardLvDict)
                {
                    if (intNotifier.Value >= cardUpgradeLevel)
                    {
                        count++;
                    }
                }
            }

            if (count > TargetProgress)
            {
                TargetProgress = count;
            }
        }
        return base.IsTargetAchieve();
    }

    public override void AddDelegate()
    {
        TrainCamp.OnUpgrade += UpgradeListener;
    }

    public override void RemoveDelegate()
    {
        TrainCamp.OnUpgrade -= UpgradeListener;
    }


    /// <summary>
    /// The equality test counts a card once, on the upgrade that brings it exactly to the level.
    /// With cardUpgradeLevel 3, an upgrade from 2 to 3 adds one and an upgrade from 3 to 4 adds
    /// nothing.
    /// </summary>
    void UpgradeListener(ETeamId teamId, EPropId propId)
    {
        if (TeamManager.Instance.TeamInfoDict[teamId].cardLvDict[propId].Value == cardUpgradeLevel)
        {
            TargetProgress++; 
        }
    }
}
/// <summary>
/// Counts every wave-clear event while subscribed. The wave id is not used.
/// </summary>
public class ClearWaveTargetTimes : TaskTarget
{

    public override void AddDelegate()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnClearEnemyOfWave += WaveClearListener;
        }
    }

    public override void RemoveDelegate()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= WaveClearListener;
        }
    }

    void WaveClearListener(int waveId)
    {
        TargetProgress++;
    }
    
}
/// <summary>
/// Counts stages cleared clearTimes times. A stage adds one point when its own clear count reaches
/// exactly clearTimes.
/// </summary>
public class ClearTargetDiffStageCertainTimes : TaskTarget
{
    public int clearTimes = 1;

    /// <summary>
    /// Per-instance clear counts keyed by stage. These counts are what tie separate game-over
    /// events to the same stage.
    /// </summary>
    public Dictionary<EStage, int> stageCompleteCountDict = new();
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnGameOver += GameOverListener;
        }
    }

    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnGameOver -= GameOverListener;
        }
    }

    void GameOverListener(bool gameClear)
    {
        if (gameClear && GameManager.Instance.SceneManager_TD != null)
        {
            stageCompleteCountDict ??= new Dictionary<EStage, int>();
            var stage = GameManager.Instance.SceneManager_TD.currentMission.Stage;
            // TryAdd inserts 0 only on a stage's first clear and leaves an existing count
            // untouched.
            stageCompleteCountDict.TryAdd(stage, 0);
            stageCompleteCountDict[stage]++;
            // The equality test means later clears of the same stage add nothing. With clearTimes
            // 2, the first clear adds nothing, the second adds one, and the third adds nothing.
            if (stageCompleteCountDict[stage] == clearTimes)
            {
                TargetProgress++;
            }
        }
    }
}

/// <summary>
/// Each death of an enemy whose Prop id is bossId counts with the chance given by possibility.
/// </summary>
public class KillBossPossibleAchieve : TaskTarget
{
    public EPropId bossId;
    [Range(0f, 1f)]
    public float possibility;

    public override void AddDelegate()
    {
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnEnemyDie += OnEnemyDie;
        }
    }

    public override void RemoveDelegate()
    {
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnEnemyDie -= OnEnemyDie;
        }
    }

    void OnEnemyDie(Transform tf)
    {
        // The random roll is evaluated first. With possibility 0 the test is never true, so Prop
        // components are looked up only after a successful roll.
        if (Random.value < possibility && tf.GetComponent<Prop>() && tf.GetComponent<Prop>().id == bossId)
        {
            TargetProgress++;
        }
    }
}
/// <summary>
/// Counts each teardown event from BuildManager.
/// </summary>
public class TeardownBuildingTargetTimes : TaskTarget
{
    
    public override void AddDelegate()
    {
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance  .OnTeardownBuilding += TeardownBdListener;
        }
    }

    public override void RemoveDelegate()
    {
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance  .OnTeardownBuilding -= TeardownBdListener;
            
        }
    }


    void TeardownBdListener()
    {
        TargetProgress++;
    }
}
/// <summary>
/// Counts confirmed builds that were placed rotated or flipped compared with their default form.
/// </summary>
public class ConfirmRotatedBuildingTargetTimes : TaskTarget
{
    
    public override void AddDelegate()
    {
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance  .OnConfirmBuild += ConfirmBdListener;
        }
    }

    public override void RemoveDelegate()
    {
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance  .OnConfirmBuild -= ConfirmBdListener;
            
        }
    }


    void ConfirmBdListener(Building building)
    {
        // Builds with no inCard are ignored, since the checks below read values from it.
        if (building.inCard == null) return;
        var dir = PropManager.GetRotatableDir(building.id);
        // The pattern is true when dir is All or any value other than RT, and the item also needs
        // a rotate prop.
        var isRotateItem = PropManager.GetRotateProp(building.id) != null && dir is EDir.All or not EDir.RT;
        // An assembly item counts as flipped when the card's space differs from the space on the
        // prefab's Building component.
        var isPutUpSideDownItem = PropManager.IsAssemblyItem(building.id) && building.inCard.space != PropManager.GetProp(building.id).GetComponent<Building>().space;
        // A building counts when its card direction is anything other than LB.
        var isBuilding = PropManager.IsBuilding(building.id) && building.inCard.dir != EDir.LB;
        if (isRotateItem || isPutUpSideDownItem || isBuilding)
        {
            TargetProgress++;
        }
    }
}
/// <summary>
/// Progress is the number of entries in TreasureUnlockDict that are marked acquired.
/// </summary>
public class UseTreasureTicketTargetTImes : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            int count = 0;
            foreach (var (eBuffId, haveAcquired) in BuffManager.Instance.TreasureUnlockDict)
            {
                if (haveAcquired) count++;
            }

            if (count > TargetProgress)
            {
                TargetProgress = count;
            }
        }
        return base.IsTargetAchieve();
    }

    public override void AddDelegate()
    {
        UITreasurePanel.OnRollNewTreasure += OnRollNewTreasure;
    }

    public override void RemoveDelegate()
    {
        UITreasurePanel.OnRollNewTreasure -= OnRollNewTreasure;
    }


    /// <summary>
    /// Adds one per roll between rescans. The next rescan raises progress only if the acquired
    /// count is higher.
    /// </summary>
    void OnRollNewTreasure(EBuffId eBuffId)
    {
        TargetProgress++;
    }
}
/// <summary>
/// Progress is the number of tasks across all lists in allTasks whose rewards have been collected.
/// </summary>
public class AchievedMainTaskTimes : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            var count = 0;
            foreach (var tasks in TaskManager.Instance.allTasks)
            {
                foreach (var task in tasks)
                {
                    if (task.bGotRewards) count++;
                }
            }
            
            if (count > TargetProgress)
            {
                TargetProgress = count;
            }

            // Unlike the other rescans, this one also pulls progress down to the count. Extra
            // increments from the listener are therefore dropped: a listener total of 5 with only
            // 4 rewarded tasks returns to 4.
            if (TargetProgress > count)
            {
                TargetProgress = count;
            }
        }
        return base.IsTargetAchieve();
    }
    
    public override void AddDelegate()
    {
        // The check is on TaskManager, but the subscription is to the static TaskCenter event.
        if (TaskManager.Instance)
        {
            TaskCenter.OnMainTaskGetReward += OnMainTaskGetReward;
        }
    }

    public override void RemoveDelegate()
    {
        if (TaskManager.Instance)
        {
            TaskCenter.OnMainTaskGetReward -= OnMainTaskGetReward;
        }
    }

    void OnMainTaskGetReward(Vector2Int value)
    {
        TargetProgress++;
    }
}

/// <summary>
/// Progress is the most skills used within a single expedition.
/// </summary>
public class UseTargetTimesSkillInOneExpedition : TaskTarget
{
    /// <summary>
    /// Uses counted since the last OnGenerateMission. The count is reset when a mission is
    /// generated.
    /// </summary>
    private int skillUseTime;
    public override void AddDelegate()
    {
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission += OnExpeditionBegin;
        }
        if (SkillManager.Instance)
        {
            SkillManager.Instance.OnSkillBegin += OnUseSkill;
        }
    }

    public override void RemoveDelegate()
    {
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission -= OnExpeditionBegin;
            
        }
        if (SkillManager.Instance)
        {
            SkillManager.Instance.OnSkillBegin -= OnUseSkill;
        }
    }

    void OnUseSkill(PlayerSkill skill)
    {
        skillUseTime++;

        // Taking the maximum keeps the best expedition. For example, 4 skills in one expedition,
        // then a reset and 2 in the next, leaves progress at 4.
        TargetProgress = Mathf.Max(TargetProgress, skillUseTime); 
    }

    void OnExpeditionBegin()
    {
        skillUseTime = 0;
    }
}

/// <summary>
/// Counts each treasure obtained from the treasure shop's static event.
/// </summary>
public class GetTreasureTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        TreasureBuffShop.OnGetTreasure += OnGetTreasure;
    }

    public override void RemoveDelegate()
    {
        TreasureBuffShop.OnGetTreasure -= OnGetTreasure;
    }

    void OnGetTreasure()
    {
        TargetProgress++;
    }
}
/// <summary>
/// Counts each card obtained from the major shop's static event.
/// </summary>
public class GetCardTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        MajorShop.OnGetCard += OnGetCard;
    }

    public override void RemoveDelegate()
    {
        MajorShop.OnGetCard -= OnGetCard;
    }

    void OnGetCard()
    {
        TargetProgress++;
    }
}
/// <summary>
/// Counts each card enchanted through the enchant shop's static event.
/// </summary>
public class EnchantCardTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        EnchantShop.OnEnchantCard += OnEnchantCard;
    }

    public override void RemoveDelegate()
    {
        EnchantShop.OnEnchantCard -= OnEnchantCard;
    }

    void OnEnchantCard()
    {
        TargetProgress++;
    }
}
/// <summary>
/// Counts each skill upgrade reported by InfntSkillShelf.
/// </summary>
public class UpgradeSkillTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        InfntSkillShelf.OnUpgradeSkill += OnUgSkill;
    }

    public override void RemoveDelegate()
    {
        InfntSkillShelf.OnUpgradeSkill -= OnUgSkill;
    }

    void OnUgSkill()
    {
        TargetProgress++;
    }
}

/// <summary>
/// Counts generated missions whose selected teams include targetTeam.
/// </summary>
public class BeginMissionWithtCertainTeamTargeTimes : TaskTarget
{
    public ETeamId targetTeam;
    public override void AddDelegate()
    {
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission += GenerateMissionListener;
        }
    }

    public override void RemoveDelegate()
    {
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission -= GenerateMissionListener;
        }
    }

    void GenerateMissionListener()
    {
        if (TeamManager.Instance.SelectedTeams.Contains(targetTeam))
        {
            TargetProgress++;
        }
    }

    /// <summary>
    /// Fills the task text's {0} with targetValue, {1} with current progress and {2} with the
    /// localized team name. The translation term is ETeamId + "/" + targetTeam, which joins the two
    /// enum names with a slash.
    /// </summary>
    public override string GetDailyTaskInfo(string text)
    {
        string teamName = LocalizationManager.GetTranslation(ETranslateType.ETeamId + "/" + targetTeam, true, 0, true, false);
        text = string.Format(text, targetValue, TargetProgress, teamName);
        return text;
    }
}
/// <summary>
/// Counts each travel event from DecorationManager, subscribed through its current instance.
/// </summary>
public class TravelCampTimes : TaskTarget
{
    public override void AddDelegate()
    {
        DecorationManager.Instance.OnTravelCamp += OnTravelCamp;
    }

    public override void RemoveDelegate()
    {
        DecorationManager.Instance.OnTravelCamp -= OnTravelCamp;
    }

    void OnTravelCamp()
    {
        TargetProgress++;
    }
}


/// <summary>
/// Progress is the lowest card level of a team, taking the best team. If targetTeam is set, only
/// that team is considered.
/// </summary>
public class UpgradeAllCardOfAnyTeamToTargetLv : TaskTarget
{
    public ETeamId targetTeam = ETeamId.none;
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            // Reuses the listener with placeholder arguments, which the listener ignores, to
            // recompute from the current card levels.
            UpgradeListener(ETeamId.none, EPropId.none);
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        TrainCamp.OnUpgrade += UpgradeListener;
    }

    public override void RemoveDelegate()
    {
        TrainCamp.OnUpgrade -= UpgradeListener;
    }


    void UpgradeListener(ETeamId teamId, EPropId propId)
    {
        var teamLvs = new Dictionary<ETeamId, int>();
        foreach (var (eTeamId, fTeamInfo) in TeamManager.Instance.TeamInfoDict)
        {
            if (targetTeam != ETeamId.none && eTeamId != targetTeam) continue;
            // Each team starts at 10, so its value is the lower of 10 and its weakest card. Cards
            // at 4, 6 and 7 give 4, and a team with no cards gives 10.
            teamLvs.AddOrEdit(eTeamId, 10);
            foreach (var (ePropId, intNotifier) in fTeamInfo.cardLvDict)
            {
                if (intNotifier.Value < teamLvs[eTeamId])
                {
                    teamLvs[eTeamId] = intNotifier.Value;
                }
            }
        }

        // The Count check avoids calling Max on an empty set, which happens when targetTeam is not
        // in TeamInfoDict.
        if (teamLvs.Values.Count > 0 && teamLvs.Values.Max() > TargetProgress)
        {
            TargetProgress = teamLvs.Values.Max();
        }
    }
}

/// <summary>
/// Progress is the number of installations at their final level, where lv is at least the number of
/// entries in upgradeInfoEachLv.
/// </summary>
public class UpgradeTargetInstallationToMaxLv : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue && CraftManager.Instance != null)
        {
            // Passes null, which the listener ignores, to force a full recount.
            InstallationUpgradeListener(null);
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        ResearchHouse.OnInstallationUpgrade += InstallationUpgradeListener;
    }

    public override void RemoveDelegate()
    {
        ResearchHouse.OnInstallationUpgrade -= InstallationUpgradeListener;
    }


    /// <summary>
    /// Recounts from scratch on every upgrade event, so events and rescans give the same number.
    /// For example, an installation with 3 upgrade entries counts once its lv reaches 3.
    /// </summary>
    void InstallationUpgradeListener(InstallationData data)
    {
        int maxLv = 0;
        foreach (var kv in CraftManager.Instance.InstallationDatasDict)
        {
            if (kv.Value.lv >= kv.Value.upgradeInfoEachLv.Count)
            {
                maxLv++;
            }
        }
        if (maxLv > TargetProgress)
        {
            TargetProgress = maxLv;
        }
    }
}
