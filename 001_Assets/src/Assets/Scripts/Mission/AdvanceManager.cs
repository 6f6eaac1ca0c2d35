/*
 * Holds the level tables for three mission modes (encounter, infinity and simulate training) and
 * resolves tower-defense scene managers for them on demand. Encounter and infinity keep, per
 * advance index, a list of SceneManagerTowerDefense assets plus a matching list of asset paths,
 * filled by LazyGet or the LoadAll methods. Simulate training uses flat lists indexed by a week
 * count. Static helpers reach the live component through Instance, which is set in Awake. The
 * highest unlocked encounter advance is a reactive Vector2Int mirrored into a stored integer
 * counter, and ClearAllLvOfEncounterAdvanceListener raises it when the star and clear rules allow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;
using Framework.Resource;
using NaughtyAttributes;
using UnityEngine.Events;
using UniRx;

/// <summary>
/// 冒险关卡管理器
/// </summary>
public class AdvanceManager: BaseMonoBehaviour
{
    /// <summary>
    /// Set in Awake, where the latest copy replaces any earlier one. GetTeamNum and GetTDManager
    /// dereference it without a null check.
    /// </summary>
    public static AdvanceManager Instance;

    /// <summary>
    /// Gate for unlocking one encounter advance: the total number of best stars needed, and whether
    /// the previous advance must already have a recorded clear.
    /// </summary>
    public class EncounterUnlockRequirement
    {
        public int starNum;
        public bool clearPrevAd = true;
    }

    public InstantlySaveLoadValue<int> selectedEncounterAdvance = new InstantlySaveLoadValue<int>("selectedEncounterAdv", 0);
    
    /// <summary>
    /// advanceIndex, tdIndex, scene managers
    /// </summary>
    public Dictionary<int, List<SceneManagerTowerDefense>> encounterAdvanceSceneManagerDict =
        new Dictionary<int, List<SceneManagerTowerDefense>>();

    /// <summary>
    /// Asset paths per advance index, passed to LazyGet to fill the matching list in
    /// encounterAdvanceSceneManagerDict. Every key used there needs an entry here, or the indexer
    /// throws.
    /// </summary>
    public Dictionary<int, List<string>> encounterAdvanceSceneManagerPathDict = new Dictionary<int, List<string>>();

    //评星条件
    public List<List<StarRequirement>> encounterStarRequirementList = new List<List<StarRequirement>>();
    //解锁条件
    public List<EncounterUnlockRequirement> encounterUnlockRequireList = new List<EncounterUnlockRequirement>();
    //完成奖励
    public List<FPropNum> encounterClearRewardList = new List<FPropNum>();
    //全星奖励
    public List<FPropNum> encounterAllStarRewardList = new List<FPropNum>();

    public AnimationCurve encounterHpCurve = new AnimationCurve();
    public AnimationCurve encounterAtkCurve = new AnimationCurve();

    /// <summary>
    /// Backing field for maxEncounterAdvanceLv; it stays null until the first read and is reset by
    /// Logout.
    /// </summary>
    static ReactiveProperty<Vector2Int> _maxEncounterAdvanceLv;
    public static int basicBfRwdPerMinute = 20;

    public static ReactiveProperty<Vector2Int> maxEncounterAdvanceLv
    {
        get
        {
            if (_maxEncounterAdvanceLv == null)
            {
                // Packs the vector into the stored counter as x * 10 + y, so a stored 23 reads as
                // (2, 3) and setting (4, 0) stores 40. The two subscriptions keep both sides in
                // step in each direction, and y must stay within 0 to 9 to survive the round trip.
                var byProperty = EnumDataTable.GetCntProperty(EMaxAdvanceLv.Encounter);
                _maxEncounterAdvanceLv = new ReactiveProperty<Vector2Int>(new Vector2Int(byProperty.Value / 10, byProperty.Value % 10));
                byProperty.Subscribe(t => { _maxEncounterAdvanceLv.Value = new Vector2Int(t / 10, t % 10); });
                _maxEncounterAdvanceLv.Subscribe(t => { byProperty.Value = t.x * 10 + t.y; });
            }
            return _maxEncounterAdvanceLv;
        }
    }
    
    /// <summary>
    /// advanceIndex, tdIndex, scene managers
    /// </summary>
    public Dictionary<int, List<SceneManagerTowerDefense>> infinityAdvanceSceneManagerDict =
        new Dictionary<int, List<SceneManagerTowerDefense>>();

    public Dictionary<int, List<string>> infinityAdvanceSceneManagerPathDict = new Dictionary<int, List<string>>();

    public bool imuneMultiplier = false;

    public int selectedInfinityAdvance = 0;

    public const int kInfinityUnlockWave = 50;
    
    /// <summary>
    /// Unlike the encounter level, the infinity level is the raw stored counter, with no packing or
    /// caching.
    /// </summary>
    public static IntProperty maxInfinityAdvanceLv => EnumDataTable.GetCntProperty(EMaxAdvanceLv.Infinity);


    /// <summary>
    /// 模拟训练
    /// </summary>
    public List<SceneManagerTowerDefense> simulateTrainingList = new List<SceneManagerTowerDefense>();
    public List<string> simulateTrainingPathList = new List<string>();
    public List<List<StarRequirement>> simulateTrainingStarRequirementList = new List<List<StarRequirement>>();
    public List<FPropNum> simulationClearRewardList = new List<FPropNum>();
    public List<FPropNum> simulationAllStarRewardList = new List<FPropNum>();
    public DateTime simulateTrainingFirstDate = new DateTime(2024, 9, 9, 0, 0, 0);
    /// <summary>
    /// Persisted week marker, exposed through LastSimulateTrainingWeek; no code in this class
    /// writes to it.
    /// </summary>
    InstantlySaveLoadValue<int> lastSimulateTrainingWeek = new InstantlySaveLoadValue<int>("lastSimulateTrainingWeek", 0);
        
    #region 无尽

    /// <summary>
    /// Counts every infinity advance key, whereas totalEncounterAdvance subtracts one.
    /// </summary>
    public int totalInfinityAdvance
    {
        get { return InfinityAdvanceSceneManagerDict.Count; }
    }
    
    public Dictionary<int, List<SceneManagerTowerDefense>> InfinityAdvanceSceneManagerDict
    {
        get { return infinityAdvanceSceneManagerDict; }
    }

    /// <summary>
    /// Fills, through LazyGet and the stored path, each infinity advance whose scene-manager list
    /// is still empty; lists that already hold entries are left alone.
    /// </summary>
    public void LoadAllInfinityAdvanceSceneManagerDictData()
    {
        foreach (var x in infinityAdvanceSceneManagerDict)
        {
            if (x.Value.Count == 0)
            {
                infinityAdvanceSceneManagerDict.LazyGet(x.Key, infinityAdvanceSceneManagerPathDict[x.Key]);
            }
        }
    }

    #endregion

    public Dictionary<int, List<SceneManagerTowerDefense>> EncounterAdvanceSceneManagerDict
    {
        get { return encounterAdvanceSceneManagerDict; }
    }

    /// <summary>
    /// Encounter counterpart of LoadAllInfinityAdvanceSceneManagerDictData, using the same
    /// empty-list test.
    /// </summary>
    public void LoadAllEncounterAdvanceSceneManagerDictData()
    {
        foreach (var x in encounterAdvanceSceneManagerDict)
        {
            if (x.Value.Count == 0)
            {
                encounterAdvanceSceneManagerDict.LazyGet(x.Key, encounterAdvanceSceneManagerPathDict[x.Key]);
            }
        }
    }

    /// <summary>
    /// One less than the number of encounter advance keys; with keys 0 to 5 this is 5, and the int
    /// overload of ClearAllLvOfEncounterAdvanceListener ignores any advance at or above it.
    /// </summary>
    public int totalEncounterAdvance
    {
        get { return encounterAdvanceSceneManagerDict.Count - 1; }
    }

    public List<SceneManagerTowerDefense> SimulateTrainingList
    {
        get { return simulateTrainingList; }
    }

    /// <summary>
    /// Appends one loaded asset per path, in order, so the indices match simulateTrainingPathList
    /// only when simulateTrainingList starts empty.
    /// </summary>
    public void LoadAllSimulateTrainingListData()
    {
        for (int i = 0; i < simulateTrainingPathList.Count; i++)
        {
            var path = simulateTrainingPathList[i];
            simulateTrainingList.Add(AssetsLoader.LoadAssetSync<SceneManagerTowerDefense>(path));
        }
    }

    /// <summary>
    /// Reloads the slot when it holds null or a destroyed Unity object. The list must already have
    /// a slot at index, or the indexer throws.
    /// </summary>
    public SceneManagerTowerDefense LazyLoadSimulateTraining(int index)
    {
        if (!simulateTrainingList[index])
        {
            var path = simulateTrainingPathList[index];
            simulateTrainingList[index] = AssetsLoader.LoadAssetSync<SceneManagerTowerDefense>(path);
        }
        return simulateTrainingList[index];
    }

    public int totalSimulateTrainingAdvance => simulateTrainingList.Count;
    /// <summary>
    /// Each weekly rotation picks its index as the week count modulo its list's length; for
    /// example, week 10 over 4 trainings selects index 2. An empty list makes the int modulo throw
    /// DivideByZeroException.
    /// </summary>
    public int simulateTrainingCurrentAdvance => simulateTrainingWeekCount % SimulateTrainingList.Count;
    public int simulateTrainingCurrentStarRequirement => simulateTrainingWeekCount % simulateTrainingStarRequirementList.Count;
    public int simulateTrainingCurrentReward => simulateTrainingWeekCount % simulationAllStarRewardList.Count;
    /// <summary>
    /// Whole weeks elapsed since simulateTrainingFirstDate, measured by NtpEx.UtcNow: 20 days gives
    /// 20 / 7 = 2.86, which is floored to 2.
    /// </summary>
    public int simulateTrainingWeekCount => Mathf.FloorToInt((NtpEx.UtcNow - simulateTrainingFirstDate).Days / 7f);
    public InstantlySaveLoadValue<int> LastSimulateTrainingWeek => lastSimulateTrainingWeek;

    
    void Awake()
    {
        // The newer copy wins: the whole GameObject of the previous instance is destroyed before
        // Instance is reassigned.
        if (Instance)
            Destroy(Instance.gameObject);
        Instance = this;
    }

    private void Start()
    {
        // Subscribes to the clear event only if a tower-defense scene exists at Start; OnDestroy
        // removes the same handler under the same check.
        if (GameManager.Instance?.SceneManager_TD != null)
        {
            var sceneTD = GameManager.Instance.SceneManager_TD;
            sceneTD.OnClearAllLvOfEncounterAdvance += ClearAllLvOfEncounterAdvanceListener;
        }
    }
    
    private void OnDestroy()
    {
        if (GameManager.Instance?.SceneManager_TD != null)
        {
            var sceneTD = GameManager.Instance.SceneManager_TD;
            sceneTD.OnClearAllLvOfEncounterAdvance -= ClearAllLvOfEncounterAdvanceListener;
        }
    }

    /// <summary>
    /// 刷新模拟训练
    /// </summary>
    public void RefreshSimulateTraining()
    {
        // Wipes the stored best simulate-training results, then calls SaveBestAdvanceClearInfo.
        MissionManager.Instance.BestSimulateTrainingAdClearInfoDict.Clear();
        GameManager.Instance.SaveBestAdvanceClearInfo();
    }

    void ClearAllLvOfEncounterAdvanceListener(int adv)
    {
        // Clears of advances at or beyond totalEncounterAdvance do not trigger an unlock check.
        if (adv >= totalEncounterAdvance) return;
        ClearAllLvOfEncounterAdvanceListener();
    }

    public static void ClearAllLvOfEncounterAdvanceListener()
    {
        if (!Instance) return;

        // The unlock scan starts just above the current level and moves up by at most one advance
        // per passing check.
        var lvUnlocked = maxEncounterAdvanceLv.Value.x;
        for (int i = lvUnlocked + 1; i < Instance.encounterUnlockRequireList.Count; i++)
        {
            // The loop breaks once i is two or more above the last unlocked level, so a failed
            // advance stops the scan. For example, at level 2, advance 3 passes and sets level 3,
            // advance 4 fails, and then i = 5 gives 5 - 3 = 2, so the loop ends at level 3.
            if (i - lvUnlocked > 1)
            {
                break;
            }

            // The total star count sums, over every advance that has a best record, the largest
            // satisfiedStar count among that advance's entries; an empty entry list makes Max
            // throw. The sum is recomputed on each pass, although its value does not change within
            // the loop.
            if (MissionManager.Instance.BestAdvanceClearInfoDict.Values.Sum(infoList => infoList.Max(info => info.satisfiedStar.Count)) >= Instance.encounterUnlockRequireList[i].starNum)
            {
                // When clearPrevAd is true, the previous advance, i - 1, must also have a
                // best-clear record.
                if (!Instance.encounterUnlockRequireList[i].clearPrevAd || MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(i - 1))
                {
                    lvUnlocked = i;
                }
            }
        }

        // Writes (level, 0), which the packing stores as level * 10, dropping any previous y
        // value.
        maxEncounterAdvanceLv.Value = new Vector2Int(lvUnlocked, 0);
    }

    public static int GetTeamNum(EMissionType missionType, int advance)
    {
        switch (missionType)
        {
            case EMissionType.encounter:
                // The team count comes from the first scene manager of the advance, loading its
                // list through LazyGet if needed. Simulate training uses its single manager, and
                // any other mission type gives 0.
                return Instance.EncounterAdvanceSceneManagerDict.LazyGet(advance,Instance.encounterAdvanceSceneManagerPathDict[advance])[0].SelectTeamNum;
            case EMissionType.infinity:
                return Instance.InfinityAdvanceSceneManagerDict.LazyGet(advance, Instance.infinityAdvanceSceneManagerPathDict[advance])[0].SelectTeamNum;
            case EMissionType.simulateTraining:
                return Instance.LazyLoadSimulateTraining(advance).SelectTeamNum;
            default:
                return 0;
        }
    }

    public static SceneManagerTowerDefense GetTDManager(int advIndex, int tdManagerIndex, EMissionType type)
    {
        switch (type)
        {
            case EMissionType.encounter:
                // Simulate training has one manager per index, so tdManagerIndex is ignored there;
                // any other mission type returns null.
                return Instance.EncounterAdvanceSceneManagerDict.LazyGet(advIndex, Instance.encounterAdvanceSceneManagerPathDict[advIndex])[tdManagerIndex];
            case EMissionType.infinity:
                return Instance.InfinityAdvanceSceneManagerDict.LazyGet(advIndex, Instance.infinityAdvanceSceneManagerPathDict[advIndex])[tdManagerIndex];
            case EMissionType.simulateTraining:
                return Instance.LazyLoadSimulateTraining(advIndex);
            default:
                return null;   
        }
    }
    
    public static void Logout()
    {
        // Drops the cached reactive level, so the next read rebuilds it from the stored counter.
        _maxEncounterAdvanceLv = null;
    }
}
