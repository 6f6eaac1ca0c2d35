/*
 * Holds one chapter's missions and display data, and answers from a highest reached level whether
 * the chapter is cleared. Early pass means the level is above the last mission's index. IsPassed
 * also accepts a best clear of that mission recorded in MissionManager. Each check reads
 * missions.Last(), which throws on an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 每一个故事mission章节的数据
/// </summary>
[Serializable]
public class MissionStoryModel
{
    public List<MissionInfo> missions;
    public int index;
    public string info;
    public long selectTime;
    public I2Term title;
    public I2Term description;

    [NonSerialized] public Sprite cover;
    public string coverPath;

    public bool IsPassed(int maxAdvance)
    {
        return maxAdvance > missions.Last().index || HasStar(missions.Last().index);
    }

    public bool IsEarlyPassed(int maxAdvance)
    {
        return maxAdvance > missions.Last().index;
    }

    public bool IsJustPass(int maxAdvance)
    {
        var endMission = missions.Last();
        // True only right after the chapter's first win of its last mission, e.g. level 21 with
        // passTimes 1 for a chapter ending at 20.
        return maxAdvance == (endMission.index + 1) && endMission.passTimes == 1;
    }

    public bool HasStar(int targetAdvance)
    {
        return MissionManager.Instance != null &&
               MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(targetAdvance);
    }
}
