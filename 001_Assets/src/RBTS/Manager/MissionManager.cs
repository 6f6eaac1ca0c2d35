/*
 * A single MissionManager resets a run's state, refills the home base and builds the mission list
 * for an advance level, saving each change through GameManager with the mission type and advance
 * passed in. AddMissionsToAvailList picks one scene manager at random and calls GenerateMission
 * once for each of its levels, plus once for an optional extra mission that is kept outside the
 * list. Each mission gets a random preset index and seed. The static IsConnecting tests whether a
 * bridge joins two lands, and ResetAllDistToCenter uses it to give each land its step count from
 * the map center. MissionInfo loads its cover sprite once and then reuses it.
 */
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Framework.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class MissionManager : SerializedMonoBehaviour
{
    public static MissionManager Instance;

    [HideInInspector] public Dictionary<int, List<FMissionClearInfo>>
        BestAdvanceClearInfoDict = new Dictionary<int, List<FMissionClearInfo>>();

    [HideInInspector] public Dictionary<int, List<FMissionClearInfo>>
        BestInfinityAdClearInfoDict = new Dictionary<int, List<FMissionClearInfo>>();

    [HideInInspector] public Dictionary<int, List<FMissionClearInfo>>
        BestSimulateTrainingAdClearInfoDict = new Dictionary<int, List<FMissionClearInfo>>();

    /// <summary>
    /// Holds the current run's missions in order, and each mission's Lv is its 1-based position at
    /// the moment it was generated.
    /// </summary>
    public List<FMission>     AvailMissionList = new List<FMission>();
    /// <summary>
    /// Holds the extra mission, which is never added to AvailMissionList, and stays null when the
    /// chosen scene manager has no extra wave preset.
    /// </summary>
    public FMission           extraMission;
    [HideInInspector] public InstantlySaveLoadValue<int> missionClearTimes = new ("missionClearTimes", 0);

    /// <summary>
    /// Starts at 2, and the setter stores any value without checking it.
    /// </summary>
    private int levelPresetSelectionCount = 2;

    public int LevelPresetSelectionCount
    {
        get { return levelPresetSelectionCount; }
        set
        {
            levelPresetSelectionCount = value;
        }
    }

    /// <summary>
    /// Raised at the end of ResetMission, after every save.
    /// </summary>
    [HideInInspector] public UnityAction OnInitiateMission;
    /// <summary>
    /// Raised after missions are generated and before the mission list is saved.
    /// </summary>
    [HideInInspector] public UnityAction OnGenerateMission;

    [HideInInspector] public List<EPropId>  UnlockedEnemyList = new List<EPropId>();

    /// <summary>
    /// Keeps the newest instance: if one already exists, that instance's whole GameObject is
    /// destroyed and this component takes the static slot.
    /// </summary>
    private void Awake()
    {
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;
    }

    /// <summary>
    /// Clears the run's missions, teams, cards, skills, treasures and curses, saving each one right
    /// after clearing it, then raises OnInitiateMission. For infinity runs the infinity data is
    /// saved first, with true passed.
    /// </summary>
    public void ResetMission(EMissionType missionType, int advance)
    {
        if (missionType == EMissionType.infinity)
            GameManager.Instance.SaveInfinityData(advance, true);

        //清空选中mission
        AvailMissionList.Clear();
        GameManager.Instance.SaveMissionList(missionType, advance);

        //清空选中Team
        TeamManager.Instance.SelectedTeams.Clear();
        GameManager.Instance.SaveSelectedTeam(missionType, advance);

        //将所有卡牌归类
        BuildManager.Instance.AllCardTypeInfo.Clear();
        BuildManager.Instance.InHandCards.Clear();
        BuildManager.Instance.InPileCards.Clear();
        BuildManager.Instance.DiscardCards.Clear();
        GameManager.Instance.SaveCardAndTypeInfo(missionType, advance);

        //清空技能
        SkillManager.Instance.SkillIdWithUpgradeNumDict.Clear();
        SkillManager.Instance.SkillList.Clear();
        GameManager.Instance.SaveSkillIdList(missionType, advance);

        //清空道具buff
        BuffManager.Instance.RemoveAllOwnedTreasure();
        GameManager.Instance.SaveOwnedTreasureBuff(missionType, advance);

        //清空诅咒
        CurseManager.Instance.currentCurses.Clear();
        GameManager.Instance.SaveCurrentCurse(missionType, advance);

        OnInitiateMission?.Invoke();
    }

    public void SetupHomeBase(EMissionType missionType, int advance)
    {
        //直接将血量调回最高血量
        HomeBaseController.Instance.MaxHeart = GameManager.Instance.homeBaseInitHeart.Value;
        // MaxHeart is set first so that Heart copies the new maximum and not the old one.
        HomeBaseController.Instance.Heart    = HomeBaseController.Instance.MaxHeart;

        //清空HomeBase上次记录的泄漏怪物
        HomeBaseController.Instance.LeakEnemy = new List<EPropId>();
        //清空HomeBase碎裂等级
        HomeBaseController.Instance.CurrentLevel = HomeBaseController.HomeBaseLevel.lv1_break;
        HomeBaseController.Instance.BrokenWave   = 0;
        GameManager.Instance.SaveHomeBase(missionType, advance);
    }

    /// <summary>
    /// Appends rather than clears: with 3 missions already listed and TotalLevel 4, the new
    /// missions get Lv 4, 5, 6 and 7. Only encounter and infinity draw a random scene manager
    /// index, and every other type uses index 0.
    /// </summary>
    public void AddMissionsToAvailList(int advance, EMissionType type = EMissionType.encounter)
    {
        int      randSceneManagerIndex          = 0;
        var manager = AdvanceManager.Instance;
        if (type == EMissionType.encounter)
        {
            // Int Random.Range excludes its maximum, so with 3 scene managers the index is 0, 1 or
            // 2. LazyGet is given this advance's path to load the list on first use.
            randSceneManagerIndex = Random.Range(0, manager.EncounterAdvanceSceneManagerDict.LazyGet(
                advance, manager.encounterAdvanceSceneManagerPathDict[advance]).Count);
        }
        else if (type == EMissionType.infinity)
        {
            randSceneManagerIndex = Random.Range(0, manager.InfinityAdvanceSceneManagerDict.LazyGet(
                advance, manager.infinityAdvanceSceneManagerPathDict[advance]).Count);
        }
        // GenerateMission looks this same manager up again with the same index.
        var curTDManager = AdvanceManager.GetTDManager(advance, randSceneManagerIndex, type);

        for (int i = 0; i < curTDManager.TotalLevel; i++)
        {
            var preIndex = AvailMissionList.Count+ 1;
            var mission  = GenerateMission(advance, randSceneManagerIndex, preIndex, type: type);
            AvailMissionList.Add(mission);
        }

        //额外关卡
        extraMission = null;
        if (curTDManager.extraWaveEnemyPreset != null)
        {
            var preIndex = AvailMissionList.Count + 1;
            // Its Lv is one past the last regular mission, for example 5 after four levels.
            var mission  = GenerateMission(advance, randSceneManagerIndex, preIndex, type: type, extra: true);
            extraMission = mission;
        }

        OnGenerateMission?.Invoke();
        GameManager.Instance.SaveMissionList(type, advance);
    }

    //生成关卡
    //seed: 种子数(生成随机关卡的)
    public FMission GenerateMission(int advance, int tdSceneIndex, int lv, int seed = -1,
        EMissionType type = EMissionType.encounter, bool extra = false)
    {
        // Builds a mission from the scene manager for the given advance, index and type, or
        // returns null when there is none. A regular mission draws its preset from the wave list
        // for level lv, so lv must be a key of LevelWaveEnemyDict. An extra mission always uses
        // preset 0.
        FMission mission = new FMission();
        var manager = AdvanceManager.Instance;
        mission.advance = advance;
        mission.missionType = type;
        mission.selectedSceneManagerIndex = tdSceneIndex;

        var curTDManager = AdvanceManager.GetTDManager(advance, tdSceneIndex, type);
        if (curTDManager == null)
        {
            return null;
        }

        mission.Scene = curTDManager.thisScene;
        mission.CenterPos = curTDManager.CenterLandPos;
        mission.LandDist = curTDManager.LandDist;
        mission.extra = extra;
        if (mission.extra)
        {
            //固定read的额外关卡
            mission.selectedLevelPresetIndex = 0;
        }
        else
        {
            // With 3 presets for this level, the index is 0, 1 or 2.
            mission.selectedLevelPresetIndex = Random.Range(0, curTDManager.LevelWaveEnemyDict[lv].Count);
        }

        // An lv of 0 leaves Lv at FMission's default.
        if (lv != 0)
            mission.Lv = lv;
        // A random seed from 0 to 9999 is always drawn, and only a positive seed argument replaces
        // it, so 0 and the default of -1 keep the random seed.
        mission.Seed = Random.Range(0, 10000);
        if (seed > 0)
            mission.Seed = seed;

        return mission;
    }

    #region 地图层级生成

    /// <summary>
    /// Returns true only when the bridge's cells meet connect positions on both lands along the
    /// direction from land1 to land2. Each land's connect positions are shifted two units along
    /// that direction, with opposite signs for the two lands, plus twice the flipped absolute
    /// direction. They are then compared as exact values with the bridge cells, offset by the pivot
    /// minus mapPos.
    /// </summary>
    public static bool IsConnecting(FLandInfo land1, FLandInfo land2, FBridgeInfo bridge)
    {
        var dir = (land2.CenterPos - land1.CenterPos).normalized;
        var mapPos = (land1.CenterPos + land2.CenterPos)*0.5f - ( dir.GetV3XYFlip().Abs() * 2);
        var availPosList = bridge.PivotPos - mapPos;
        bool hasLand1 = false, hasLand2 = false;

        var land1AvailConnectPosOnDir = land1.landPrefab.AvailConnectPosOnDir(dir.GetDirByVector3());
        for (var i = 0; i < land1AvailConnectPosOnDir.Count; i++)
        {
            land1AvailConnectPosOnDir[i] = land1AvailConnectPosOnDir[i] - dir * 2 + (dir.GetV3XYFlip().Abs() * 2);
        }
        var land2AvailConnectPosOnDir = land2.landPrefab.AvailConnectPosOnDir((-dir).GetDirByVector3());
        for (var i = 0; i < land2AvailConnectPosOnDir.Count; i++)
        {
            land2AvailConnectPosOnDir[i] = land2AvailConnectPosOnDir[i] + dir * 2 + (dir.GetV3XYFlip().Abs() * 2);
        }
        var availPosNum    = bridge.bridgePrefab.availPos.Count;
        for (var i = 0; i < availPosNum; i++)
        {
            var posSelf = bridge.bridgePrefab.availPos[i];
            // The cast to Vector2 drops the offset's z.
            var posAdd  = posSelf + (Vector2) availPosList;

            // A cell with any component along dir, or a first or last cell that touches neither
            // land, rejects the bridge at once. Any other cell that hits a land's position marks
            // that land as reached.
            if (Vector3.Dot(posSelf, dir) != 0 //无视排除对角线情况
                || (i == 0                     && !land1AvailConnectPosOnDir.Contains(posAdd) && !land2AvailConnectPosOnDir.Contains(posAdd))
                || (i == availPosNum - 1       && !land1AvailConnectPosOnDir.Contains(posAdd) && !land2AvailConnectPosOnDir.Contains(posAdd)))
            {
                hasLand1 = false;
                hasLand2 = false;
                break;
            }
            else
            {
                if (land1AvailConnectPosOnDir.Contains(posAdd))
                {
                    hasLand1 = true;
                }
                if (land2AvailConnectPosOnDir.Contains(posAdd))
                {
                    hasLand2 = true;
                }
            }
        }

        if (hasLand1 && hasLand2)
        {
            return true;
        }

        return false;
    }

    //重取所有地点离中心的距离
    public void ResetAllDistToCenter(FMission mission, Dictionary<Vector3, FLandInfo> landDict,
        Dictionary<Vector3, FBridgeInfo> bridgeDict)
    {
        // Does nothing when no land sits at the mission center. Otherwise every land starts at 999
        // so that any real path is shorter, and lands with no bridged path to the center stay at
        // 999.
        if (!landDict.ContainsKey(mission.CenterPos))
        {
            return;
        }

        foreach (var i in landDict)
        {
            //初始尽量拉大距离
            i.Value.DistToCenter = 999;
        }

        landDict[mission.CenterPos].DistToCenter = 0;
        SetLandDistToCenter(mission, landDict[mission.CenterPos], landDict, bridgeDict);
    }

    /// <summary>
    /// Works as a depth-first relaxation over the four neighbour positions. A neighbour land that
    /// has a bridge at the midpoint accepted by IsConnecting, and whose distance exceeds this
    /// land's plus 1, is lowered and then searched from. If land A is first reached with a distance
    /// of 3 and later through the center with a distance of 1, it drops to 1 and its neighbours are
    /// walked again. Lowering only on a strictly greater value ends the recursion.
    /// </summary>
    private void SetLandDistToCenter(FMission mission, FLandInfo curLand, Dictionary<Vector3, FLandInfo> landDict,
        Dictionary<Vector3, FBridgeInfo> bridgeDict)
    {
        for (int i = 0; i < 4; i++)
        {
            if (landDict.TryGetValue(curLand.GetDirLandPos(i, mission), out FLandInfo otherLand))
            {
                // The bridge is found only at the exact midpoint of the two land centers.
                if (bridgeDict.TryGetValue((curLand.CenterPos + otherLand.CenterPos) * 0.5f,
                        out FBridgeInfo bridge))
                {
                    if (IsConnecting(curLand, otherLand, bridge))
                    {
                        if (otherLand.DistToCenter > curLand.DistToCenter + 1)
                        {
                            otherLand.DistToCenter = curLand.DistToCenter + 1;
                            SetLandDistToCenter(mission, otherLand, landDict, bridgeDict);
                        }
                    }
                }
            }
        }
    }

    #endregion
}

[System.Serializable]
public class MissionInfo
{
    public EMissionType missionType;
    public int index;
    public I2Term info;
    public I2Term name;
    public long selectTime;
    private Sprite _cover;

    public string coverPath;

    public bool showPassed;

    public int passTimes;

    /// <summary>
    /// On the first call, loads the sprite synchronously from DefaultPackage and caches it, using
    /// coverPath's file name without its extension as the sub-asset name, so "Covers/m1.png" gives
    /// "m1". Each call passes the cached sprite to the callback if the callback is not null, and a
    /// null load result is tried again on the next call.
    /// </summary>
    public void SetCover(Action<Sprite> callback)
    {
        if (_cover == null)
        {
            var fileName = System.IO.Path.GetFileNameWithoutExtension(coverPath);
            _cover = AssetsLoader.LoadSubAssetsSync<Sprite>(coverPath, fileName, "DefaultPackage");
        }

        callback?.Invoke(_cover);
    }
}
