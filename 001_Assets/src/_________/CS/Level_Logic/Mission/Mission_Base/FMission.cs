/*
 * Describes one mission stronghold: its scene, advance, level, mission type, land bounds, and the
 * wave selections built for it. Some values come from the Scene enum name split on '_': Stage from
 * the first part, and the fallback Lv from the length of the third. selectedLevelPreset finds the
 * wave preset through AdvanceManager's per-advance scene manager tables, using advance,
 * selectedSceneManagerIndex, lv and selectedLevelPresetIndex. TotalWaveCount and
 * selectionPoolIndex are built on that lookup. Fields marked ES3NonSerializable are left out of
 * Easy Save data.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

/// <summary>
/// 关卡据点，对应敌方MissionScene
/// </summary>
public class FMission
{
    public EScene Scene;
    /// <summary>
    /// Starts at -1; the preset lookups use it as a dictionary key.
    /// </summary>
    public int advance = -1;

    public bool extra = false;

    [HideInInspector]
    public int lv; // 当前运行的基础小关里程数

    [ES3NonSerializable]
    public Dictionary<EnemySquadPreset, Dictionary<int, WaveManager.FSpawnInfo>> waveEnemyDataDict = new Dictionary<EnemySquadPreset, Dictionary<int, WaveManager.FSpawnInfo>>();

    [ES3NonSerializable]
    public Dictionary<int, List<WaveManager.FSpawnInfo>> waveSelectBossDict = new Dictionary<int, List<WaveManager.FSpawnInfo>>();

    [ES3NonSerializable]
    public Dictionary<int, List<EnemySquadPreset>> waveSelectSquadDict = new Dictionary<int, List<EnemySquadPreset>>();

    [ES3NonSerializable]
    public Dictionary<int, List<List<PropIdData>>> waveSelectRewardsDict = new Dictionary<int, List<List<PropIdData>>>();

    [ES3NonSerializable]
    public Dictionary<int, List<Curse>> waveSelectCursesDict = new Dictionary<int, List<Curse>>();

    [ES3NonSerializable]
    public List<int> landWaveIndex = new List<int>();

    public int Seed;            // 选波池种子
    public int failCount;       // 据点失败次数 UI
    public bool bPassed;        // 据点通关 UI
    public float gameTime;      // 据点游玩时长 UI

    public int selectedEliteWave;

    public EStage Stage
    {
        get
        {
            EStage result = EStage.none;
            // Parses the text before the first underscore of the Scene name. If parsing fails,
            // TryParse leaves the enum's default value, which is not necessarily none.
            Enum.TryParse(Scene.ToString().Split('_')[0], out result);
            return result;
        }
    }

    public int TotalWaveCount
    {
        get
        {
            // Each read runs the full selectedLevelPreset lookup again.
            if (selectedLevelPreset)
            {
                // Infinity missions use a cap set by advance: below 4 gives 60 waves, 4 to 7 gives
                // 120, and 8 or more gives Int32.MaxValue, which has no practical end. Other types
                // use the preset's wave list length.
                if (missionType == EMissionType.infinity)
                {
                    if (advance < 4)
                    {
                        return 60;
                    }
                    else if (advance < 8)
                    {
                        return 120;
                    }
                    else
                    {
                        return Int32.MaxValue;
                    }
                }
                return selectedLevelPreset.waveEnemyInfoList.Count;
            }

            return 0;
        }
    }

    public int Lv
    {
        get
        {
            // An unset lv of 0 falls back to the length of the third '_' part of the Scene name,
            // so a name like A_B_xxx yields 3. Names with fewer parts return 0.
            if (lv == 0 && Scene.ToString().Split('_').Length > 2)
            {
                return Scene.ToString().Split('_')[2].Length;
            }

            return lv;
        }
        set => lv = value;
    }


    [HideInInspector]
    public Vector3 CenterPos;
    [HideInInspector]
    public Vector3 LandDist;
    public Bounds LandBound;

    public EMissionType missionType;
    public float hpMultiMod;
    [HideInInspector]
    public float atkMultiMod;

    public Bounds ExtBound
    {
        get
        {
            // landBound is LandBound moved by -CenterPos and grown by LandDist on each side.
            // extBound has the same centre and is LandDist.x*5 wide and LandDist.y*2 high.
            var landBound = new Bounds(LandBound.center - CenterPos, LandBound.size + LandDist * 2f);
            var extBound = new Bounds(LandBound.center - CenterPos, new Vector3(LandDist.x * 5f, LandDist.y * 2f));

            // On each axis, one edge of landBound moves out to extBound when extBound reaches past
            // it. Example: LandBound size (10,6) and LandDist (4,2) give landBound 18x10 and
            // extBound 20x4. The right edge moves from +9 to +10, so the width becomes 19, and y
            // is unchanged because 2 < 5.
            if (extBound.max.x >= landBound.max.x)
            {
                landBound.max = new Vector3(extBound.max.x, landBound.max.y);
            }
            else if (extBound.min.x <= landBound.min.x)
            {
                landBound.min = new Vector3(extBound.min.x, landBound.min.y);
            }

            if (extBound.max.y >= landBound.max.y)
            {
                landBound.max = new Vector3(landBound.max.x, extBound.max.y);
            }
            else if (extBound.min.y <= landBound.min.y)
            {
                landBound.min = new Vector3(landBound.min.x, extBound.min.y);
            }
            return landBound;
        }
    }

    #region Level Settings

    [HideInInspector]
    public int selectedSceneManagerIndex = -1;
    [HideInInspector]
    public int selectedLevelPresetIndex = -1;

    [ES3NonSerializable]
    public LevelWaveEnemyPreset selectedLevelPreset
    {
        get
        {
            var sceneManagerIndex = selectedSceneManagerIndex;
            Dictionary<int, List<SceneManagerTowerDefense>> dict = null;
            // Encounter and infinity missions load the scene manager list for advance through
            // LazyGet with the matching path table. They index it by selectedSceneManagerIndex,
            // then by lv and selectedLevelPresetIndex.
            if (missionType == EMissionType.encounter)
            {
                dict = AdvanceManager.Instance.EncounterAdvanceSceneManagerDict;
                // ContainsKey runs before LazyGet, so the path table is read only for advances
                // already in dict. The last test compares the level dictionary's entry count with
                // lv.
                if (dict != null && dict.ContainsKey(advance) && sceneManagerIndex >= 0 &&
                    dict.LazyGet(advance, AdvanceManager.Instance.encounterAdvanceSceneManagerPathDict[advance]).Count > sceneManagerIndex
                    && dict[advance][sceneManagerIndex].LevelWaveEnemyDict.Count >= lv)
                {
                    return dict[advance][sceneManagerIndex].LevelWaveEnemyDict[lv][selectedLevelPresetIndex];
                }
            }
            else if (missionType == EMissionType.infinity)
            {
                dict = AdvanceManager.Instance.InfinityAdvanceSceneManagerDict;
                if (dict != null && dict.ContainsKey(advance) && sceneManagerIndex >= 0 &&
                    dict.LazyGet(advance, AdvanceManager.Instance.infinityAdvanceSceneManagerPathDict[advance]).Count > sceneManagerIndex
                    && dict[advance][sceneManagerIndex].LevelWaveEnemyDict.Count >= lv)
                {
                    return dict[advance][sceneManagerIndex].LevelWaveEnemyDict[lv][selectedLevelPresetIndex];
                }
            }
            else if (missionType == EMissionType.simulateTraining)
            {
                // Simulated training loads its scene manager by advance alone and ignores
                // selectedSceneManagerIndex. dict stays null here, so a failed count test ends in
                // null.
                var simulateDict = AdvanceManager.Instance.LazyLoadSimulateTraining(advance).LevelWaveEnemyDict;
                if (simulateDict.Count >= lv)
                {
                    return simulateDict[lv][selectedLevelPresetIndex];
                }
            }

            // Reached when the level dictionary has fewer entries than lv, or when an earlier test
            // failed. An lv above sceneManager.TotalLevel gives its extraWaveEnemyPreset;
            // otherwise the regular entry is read.
            if (dict != null && dict.TryGetValue(advance, out var list))
            {
                if (sceneManagerIndex >= 0 && list.Count > sceneManagerIndex)
                {
                    var sceneManager = dict[advance][sceneManagerIndex];
                    if (lv > sceneManager.TotalLevel)
                    {
                        return sceneManager.extraWaveEnemyPreset;
                    }
                    
                    return sceneManager.LevelWaveEnemyDict[lv][selectedLevelPresetIndex];
                }
            }
            else
            {
                return null;
            }

            return null;
        }
    }
    #endregion

    // 放置区域波次信息
    [ES3NonSerializable]
    public List<WaveEnemyData> waveData = new List<WaveEnemyData>();

    [ES3NonSerializable]
    public int selectionPoolIndex
    {
        get
        {
            var preset = selectedLevelPreset;
            if (preset != null && preset.waveSelectionPool != null && preset.waveSelectionPool.Count > 0)
            {
                // Example: Seed 7 with a pool of 3 gives index 1. C# % keeps the sign of Seed, so
                // a negative Seed gives a negative result.
                return this.Seed % preset.waveSelectionPool.Count;
            }

            return 0;
        }
    }

    /// <summary>
    /// Summary of one wave: enemy count, total HP, elite flag, and spawn infos for its enemies and
    /// its boss.
    /// </summary>
    public class WaveEnemyData
    {
        public int totalEnemyNum; // 怪物数量
        public float totalEnemyHp; // 总血量
        public bool isElite; // 是否是精英波
        public WaveManager.FSpawnInfo spawnInfo;
        public WaveManager.FSpawnInfo bossSpawnInfo;
    }

    /// <summary>
    /// A prop id paired with an optional team id; two instances are equal when both parts match.
    /// </summary>
    public class PropIdData
    {
        public EPropId propId;
        public ETeamId? teamId;

        protected bool Equals(PropIdData other)
        {
            return propId == other.propId && teamId == other.teamId;
        }

        public static bool operator ==(PropIdData left, PropIdData right)
        {
            // The ?. operators make two nulls equal, while a null never equals an instance,
            // because a null propId never matches a value.
            return left?.propId == right?.propId && left?.teamId == right?.teamId;
        }

        public static bool operator !=(PropIdData left, PropIdData right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The cast throws InvalidCastException for objects of another type; a null obj goes on
            // to ==.
            return this == (PropIdData)obj;
        }

        public override int GetHashCode()
        {
            // The hash comes from object identity, not from propId or teamId.
            return base.GetHashCode();
        }
    }
}
