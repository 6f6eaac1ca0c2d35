/*
 * Builds and queries the catalog of chapters and missions for three mission types: encounter,
 * infinity and simulate training. LoadFromCode fills the three lists. The queries then compare
 * mission indexes with the highest level AdvanceManager records for the type. A chapter counts as
 * passed early once that level is above its last mission's index. LastPass, PreSelected and
 * PreMission remember the player's choice through selectTime stamps. CheckShowPassed pairs the
 * mission just cleared with the next one. GameOver counts wins per mission. The static queries use
 * the singleton instance and call First or Last on these lists, so the catalog must be loaded
 * before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Log;
using FPS;
using Managers.Base;
using Proxima;

/// <summary>
/// 任务剧情管理器
/// </summary>
[Serializable, Version(11)]
public class MissionStoryManager : ES3SingletonClass<MissionStoryManager>
{
    /// <summary>
    /// Encounter chapters in play order. Their mission indexes run on across chapters (0-3, 4-10,
    /// 11-20 and so on up to 50), so one highest level can be compared with any chapter's last
    /// mission index.
    /// </summary>
    public List<MissionStoryModel> encounterStories;
    /// <summary>
    /// Infinity chapters. The single chapter numbers its missions from 0, and they are compared
    /// with maxInfinityAdvanceLv rather than with the encounter level.
    /// </summary>
    public List<MissionStoryModel> infinityStories;
    /// <summary>
    /// Simulate training chapters, filled with one chapter that holds a single mission at index 0.
    /// </summary>
    public List<MissionStoryModel> simulateTrainingStories;

    /// <summary>
    /// Keeps the current instance as it is and ignores the old saved copy, so nothing from an
    /// earlier saved version is carried over here.
    /// </summary>
    protected internal override MissionStoryManager AnalysisOldVersion(MissionStoryManager old = null)
    {
        return this;
    }

    public static bool IsProloguePassed()
    {
        // True once the x component of maxEncounterAdvanceLv is above the prologue's last mission
        // index, 3, so a level of 4 or more passes it. First() throws on an empty list.
        return instance.encounterStories.First().IsEarlyPassed(AdvanceManager.maxEncounterAdvanceLv.Value.x);
    }

    /// <summary>
    /// Tells whether the chapter holding the mission now being played is already behind the
    /// player's highest encounter level. It returns false outside a TD scene or when no chapter
    /// lists that mission.
    /// </summary>
    public static bool IsStoryEarlyPassed(bool isJustPass = false)
    {
        if (GameManager.Instance == null)
            return false;
        if (GameManager.Instance.SceneManager_TD == null)
            return false;

        // The current mission's advance is matched against the running encounter mission indexes,
        // not against chapter numbers.
        int currentAdvance = GameManager.Instance.SceneManager_TD.currentMission.advance;

        // Takes the first chapter that lists this index. In the catalog built by LoadFromCode no
        // encounter index repeats across chapters, so at most one chapter matches.
        var storyModel =
            instance.encounterStories.FirstOrDefault(t => t.missions.Exists(a => a.index == currentAdvance));
        if (storyModel == null) return false;
        var result = storyModel.IsEarlyPassed(AdvanceManager.maxEncounterAdvanceLv.Value.x);
        // With isJustPass, a chapter is not counted when its last mission was won exactly once and
        // the level sits exactly one past it. E.g. chapter two ends at 20: a level of 21 with
        // passTimes 1 turns true into false, while a level of 22 stays true.
        if (isJustPass)
        {
            result = result && !storyModel.IsJustPass(AdvanceManager.maxEncounterAdvanceLv.Value.x);
        }

        return result;
    }


    /// <summary>
    /// Replaces all three chapter lists with the data below, then returns whatever the base class's
    /// LoadFromCode returns.
    /// </summary>
    protected internal override MissionStoryManager LoadFromCode()
    {
        encounterStories = new List<MissionStoryModel>()
        {
            //序章
            new()
            {
                // The chapter index is the chapter's own number. The missions inside it carry the
                // running mission index.
                index = 0,
                info = "序章",
                title = new I2Term("Advance/EncounterStory0/Title"),
                description = new I2Term("Advance/EncounterStory0/Info"),

                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // Prologue missions are 0 to 3, and IsProloguePassed depends on 3 being
                        // the last of them.
                        index = 0,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter0/Name"),
                        info = new I2Term("Advance/Encounter0/Info")
                    },
                    new()
                    {
                        index = 1,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter1/Name"),
                        info = new I2Term("Advance/Encounter1/Info")
                    },
                    new()
                    {
                        index = 2,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter2/Name"),
                        info = new I2Term("Advance/Encounter2/Info")
                    },
                    new()
                    {
                        index = 3,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter3/Name"),
                        info = new I2Term("Advance/Encounter3/Info")
                    },
                }
            },
            //第一章
            new()
            {
                index = 1,
                info = "第一章",
                title = new I2Term("Advance/EncounterStory1/Title"),
                description = new I2Term("Advance/EncounterStory1/Info"),
                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // Chapter one continues the numbering at 4, right after the prologue, and
                        // ends at 10.
                        index = 4,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter4/Name"),
                        info = new I2Term("Advance/Encounter4/Info")
                    },
                    new()
                    {
                        index = 5,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter5/Name"),
                        info = new I2Term("Advance/Encounter5/Info")
                    },
                    new()
                    {
                        index = 6,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter6/Name"),
                        info = new I2Term("Advance/Encounter6/Info")
                    },
                    new()
                    {
                        index = 7,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter7/Name"),
                        info = new I2Term("Advance/Encounter7/Info")
                    },
                    new()
                    {
                        index = 8,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter8/Name"),
                        info = new I2Term("Advance/Encounter8/Info")
                    },
                    new()
                    {
                        index = 9,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter9/Name"),
                        info = new I2Term("Advance/Encounter9/Info")
                    },
                    new()
                    {
                        index = 10,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter10/Name"),
                        info = new I2Term("Advance/Encounter10/Info")
                    }
                }
            },
            //第二章
            new()
            {
                index = 2,
                info = "第二章",
                title = new I2Term("Advance/EncounterStory2/Title"),
                description = new I2Term("Advance/EncounterStory2/Info"),
                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // Chapter two covers missions 11 to 20.
                        index = 11,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter11/Name"),
                        info = new I2Term("Advance/Encounter11/Info")
                    },
                    new()
                    {
                        index = 12,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter12/Name"),
                        info = new I2Term("Advance/Encounter12/Info")
                    },
                    new()
                    {
                        index = 13,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter13/Name"),
                        info = new I2Term("Advance/Encounter13/Info")
                    },
                    new()
                    {
                        index = 14,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter14/Name"),
                        info = new I2Term("Advance/Encounter14/Info")
                    },
                    new()
                    {
                        index = 15,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter15/Name"),
                        info = new I2Term("Advance/Encounter15/Info")
                    },
                    new()
                    {
                        index = 16,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter16/Name"),
                        info = new I2Term("Advance/Encounter16/Info")
                    },
                    new()
                    {
                        index = 17,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter17/Name"),
                        info = new I2Term("Advance/Encounter17/Info")
                    },
                    new()
                    {
                        index = 18,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter18/Name"),
                        info = new I2Term("Advance/Encounter18/Info")
                    },
                    new()
                    {
                        index = 19,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter19/Name"),
                        info = new I2Term("Advance/Encounter19/Info")
                    },
                    new()
                    {
                        index = 20,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter20/Name"),
                        info = new I2Term("Advance/Encounter20/Info")
                    },
                }
            },
            //第三章
            new()
            {
                index = 3,
                info = "第三章",
                title = new I2Term("Advance/EncounterStory3/Title"),
                description = new I2Term("Advance/EncounterStory3/Info"),
                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // Chapter three covers missions 21 to 30.
                        index = 21,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter21/Name"),
                        info = new I2Term("Advance/Encounter21/Info")
                    },
                    new()
                    {
                        index = 22,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter22/Name"),
                        info = new I2Term("Advance/Encounter22/Info")
                    },
                    new()
                    {
                        index = 23,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter23/Name"),
                        info = new I2Term("Advance/Encounter23/Info")
                    },
                    new()
                    {
                        index = 24,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter24/Name"),
                        info = new I2Term("Advance/Encounter24/Info")
                    },
                    new()
                    {
                        index = 25,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter25/Name"),
                        info = new I2Term("Advance/Encounter25/Info")
                    },
                    new()
                    {
                        index = 26,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter26/Name"),
                        info = new I2Term("Advance/Encounter26/Info")
                    },
                    new()
                    {
                        index = 27,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter27/Name"),
                        info = new I2Term("Advance/Encounter27/Info")
                    },
                    new()
                    {
                        index = 28,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter28/Name"),
                        info = new I2Term("Advance/Encounter28/Info")
                    },
                    new()
                    {
                        index = 29,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter29/Name"),
                        info = new I2Term("Advance/Encounter29/Info")
                    },
                    new()
                    {
                        index = 30,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter30/Name"),
                        info = new I2Term("Advance/Encounter30/Info")
                    },
                }
            },
            //第四章
            new()
            {
                index = 4,
                info = "第四章",
                title = new I2Term("Advance/EncounterStory4/Title"),
                description = new I2Term("Advance/EncounterStory4/Info"),
                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // Chapter four covers missions 31 to 40.
                        index = 31,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter31/Name"),
                        info = new I2Term("Advance/Encounter31/Info")
                    },
                    new()
                    {
                        index = 32,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter32/Name"),
                        info = new I2Term("Advance/Encounter32/Info")
                    },
                    new()
                    {
                        index = 33,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter33/Name"),
                        info = new I2Term("Advance/Encounter33/Info")
                    },
                    new()
                    {
                        index = 34,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter34/Name"),
                        info = new I2Term("Advance/Encounter34/Info")
                    },
                    new()
                    {
                        index = 35,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter35/Name"),
                        info = new I2Term("Advance/Encounter35/Info")
                    },
                    new()
                    {
                        index = 36,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter36/Name"),
                        info = new I2Term("Advance/Encounter36/Info")
                    },
                    new()
                    {
                        index = 37,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter37/Name"),
                        info = new I2Term("Advance/Encounter37/Info")
                    },
                    new()
                    {
                        index = 38,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter38/Name"),
                        info = new I2Term("Advance/Encounter38/Info")
                    },
                    new()
                    {
                        index = 39,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter39/Name"),
                        info = new I2Term("Advance/Encounter39/Info")
                    },
                    new()
                    {
                        index = 40,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter40/Name"),
                        info = new I2Term("Advance/Encounter40/Info")
                    },
                }
            },
            //第五章
            new()
            {
                index = 5,
                info = "第五章",
                title = new I2Term("Advance/EncounterStory5/Title"),
                description = new I2Term("Advance/EncounterStory5/Info"),
                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // Chapter five covers missions 41 to 50. As the last encounter chapter, it
                        // is where LastPass lands once the level reaches the encounter total.
                        index = 41,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter41/Name"),
                        info = new I2Term("Advance/Encounter41/Info")
                    },
                    new()
                    {
                        index = 42,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter42/Name"),
                        info = new I2Term("Advance/Encounter42/Info")
                    },
                    new()
                    {
                        index = 43,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter43/Name"),
                        info = new I2Term("Advance/Encounter43/Info")
                    },
                    new()
                    {
                        index = 44,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter44/Name"),
                        info = new I2Term("Advance/Encounter44/Info")
                    },
                    new()
                    {
                        index = 45,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter45/Name"),
                        info = new I2Term("Advance/Encounter45/Info")
                    },
                    new()
                    {
                        index = 46,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter46/Name"),
                        info = new I2Term("Advance/Encounter46/Info")
                    },
                    new()
                    {
                        index = 47,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter47/Name"),
                        info = new I2Term("Advance/Encounter47/Info")
                    },
                    new()
                    {
                        index = 48,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter48/Name"),
                        info = new I2Term("Advance/Encounter48/Info")
                    },
                    new()
                    {
                        index = 49,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter49/Name"),
                        info = new I2Term("Advance/Encounter49/Info")
                    },
                    new()
                    {
                        index = 50,
                        missionType = EMissionType.encounter,
                        name = new I2Term("Advance/Encounter50/Name"),
                        info = new I2Term("Advance/Encounter50/Info")
                    },
                }
            },
        };

        // The one infinity chapter gets missions 0 to 3 here. The loop after this list appends
        // more missions, from 4 up to the integer value of EInfinityAdvanceLv.Lv11, with the same
        // term key pattern.
        infinityStories = new List<MissionStoryModel>()
        {
            new()
            {
                // Story indexes 8 and 9 for the infinity and simulate training chapters are kept
                // apart from the encounter chapter numbers 0 to 5.
                index = 8,
                info = "无尽",
                title = new I2Term("Advance/InfinityStory1/Title"),
                description = new I2Term("Advance/InfinityStory1/Info"),
                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // Infinity mission indexes restart at 0. GetCurMax and LastPass compare
                        // them with maxInfinityAdvanceLv.
                        index = 0,
                        missionType = EMissionType.infinity,
                        name = new I2Term("Advance/Infinity0/Name"),
                        info = new I2Term("Advance/Infinity0/Info")
                    },
                    new()
                    {
                        index = 1,
                        missionType = EMissionType.infinity,
                        name = new I2Term("Advance/Infinity1/Name"),
                        info = new I2Term("Advance/Infinity1/Info")
                    },
                    new()
                    {
                        index = 2,
                        missionType = EMissionType.infinity,
                        name = new I2Term("Advance/Infinity2/Name"),
                        info = new I2Term("Advance/Infinity2/Info")
                    },
                    new()
                    {
                        index = 3,
                        missionType = EMissionType.infinity,
                        name = new I2Term("Advance/Infinity3/Name"),
                        info = new I2Term("Advance/Infinity3/Info")
                    },
                }
            },
        };

        // 无尽4-11: 由无尽{n-4}通过50波解锁 (ValueListener), 8起的成绩登上排行榜
        for (var i = 4; i <= (int)EInfinityAdvanceLv.Lv11; i++)
            infinityStories[0].missions.Add(new MissionInfo { index = i, missionType = EMissionType.infinity,
                name = new I2Term($"Advance/Infinity{i}/Name"), info = new I2Term($"Advance/Infinity{i}/Info") });

        simulateTrainingStories = new List<MissionStoryModel>()
        {
            new()
            {
                index = 9,
                info = "模拟特训",
                title = new I2Term("Advance/SimulateTrainingStory1/Title"),
                description = new I2Term("Advance/SimulateTrainingStory1/Info"),
                missions = new List<MissionInfo>()
                {
                    new()
                    {
                        // The only simulate training mission. GetCurMax and GetTotal both return
                        // totalSimulateTrainingAdvance for this type, so LastPass always selects
                        // this last mission.
                        index = 0,
                        missionType = EMissionType.simulateTraining,
                        name = new I2Term("Advance/SimulateTraining0/Name"),
                        info = new I2Term("Advance/SimulateTraining0/Info")
                    },
                }
            },
        };

        // Returns what the base class's LoadFromCode returns, after the lists are set.
        return base.LoadFromCode();
    }

    public List<MissionStoryModel> GetMissionStories(EMissionType missionType)
    {
        // An unknown mission type falls back to the encounter list, so every type maps to some
        // list.
        return missionType switch
        {
            EMissionType.infinity => infinityStories,
            EMissionType.encounter => encounterStories,
            EMissionType.simulateTraining => simulateTrainingStories,
            _ => encounterStories
        };
    }

    public int GetCurMax(EMissionType missionType)
    {
        // Highest level reached for the type: the x component of the encounter level pair, the
        // infinity level, or for simulate training the total itself. Any other type gives 0.
        return missionType switch
        {
            EMissionType.encounter => AdvanceManager.maxEncounterAdvanceLv.Value.x,
            EMissionType.infinity => AdvanceManager.maxInfinityAdvanceLv.Value,
            EMissionType.simulateTraining => AdvanceManager.Instance.totalSimulateTrainingAdvance,
            _ => 0
        };
    }

    public int GetTotal(EMissionType missionType)
    {
        // Number of levels per type as AdvanceManager keeps them. An unknown type gives 0, which
        // with GetCurMax's 0 makes LastPass treat it as fully cleared.
        return missionType switch
        {
            EMissionType.encounter => AdvanceManager.Instance.totalEncounterAdvance,
            EMissionType.infinity => AdvanceManager.Instance.totalInfinityAdvance,
            EMissionType.simulateTraining => AdvanceManager.Instance.totalSimulateTrainingAdvance,
            _ => 0
        };
    }

    /// <summary>
    /// Selects the chapter and mission at the player's current frontier and stamps both with the
    /// current time, so that PreSelected picks them next.
    /// </summary>
    public void LastPass(EMissionType missionType, ref MissionStoryModel storyModel, ref MissionInfo missionInfo)
    {
        var curMax = GetCurMax(missionType);
        var models = GetMissionStories(missionType);
        var total = GetTotal(missionType);
        // Millisecond Unix stamp from NtpEx. It uses network time once that is synchronized and
        // the device clock before then.
        var stamp = NtpEx.NowStampMS;
        // When the reached level is at or past the total, there is no mission at that index to
        // point at, so the last mission of the last chapter is chosen. Simulate training always
        // takes this branch, and so does an unknown type (0 >= 0), which lands on the last
        // encounter mission.
        if (curMax >= total)
        {
            storyModel = models[models.Count - 1];
            // ^1 is the last mission of that chapter. This throws if the chapter has no missions.
            missionInfo = storyModel.missions[^1];
            //主界面上次点击时间
            storyModel.selectTime = stamp;
            //详情弹窗上次点击时间
            missionInfo.selectTime = stamp;
            return;
        }
        else
        {
            // Otherwise the first mission whose index equals the reached level is chosen. E.g. an
            // encounter level of 12 selects mission 12, the second entry of chapter two.
            foreach (var c in models)
            {
                foreach (var d in c.missions)
                {
                    if (d.index == curMax)
                    {
                        missionInfo = d;
                        storyModel = c;
                        // Both stamps are written, so the chapter and the mission each become the
                        // latest choice for PreSelected.
                        storyModel.selectTime = stamp;
                        missionInfo.selectTime = stamp;
                        return;
                    }
                }
            }
        }
        // Reached only when no mission has that index. The ref arguments then keep the values the
        // caller passed in.
        Debugger.Error($"LastPass Error");
    }

    /// <summary>
    /// Restores the last choice: the chapter with the largest selectTime and, found separately, the
    /// mission with the largest selectTime across all chapters. The chosen mission therefore need
    /// not lie in the chosen chapter.
    /// </summary>
    public void PreSelected(EMissionType missionType, ref MissionStoryModel storyModel, ref MissionInfo missionInfo)
    {
        // Starting below any stamp means the first chapter and first mission win while all stamps
        // are still 0. Strict > keeps the earlier entry on ties, and an empty list leaves the refs
        // as passed.
        var max1 = long.MinValue;
        var max2 = long.MinValue;
        foreach (var a in GetMissionStories(missionType))
        {
            if (a.selectTime > max1)
            {
                storyModel = a;
                max1 = a.selectTime;
            }

            // The mission search runs over every chapter, not just the one chosen above.
            foreach (var b in a.missions)
                if (b.selectTime > max2)
                {
                    missionInfo = b;
                    max2 = b.selectTime;
                }
        }
    }

    /// <summary>
    /// The same latest-stamp search as PreSelected's mission part, limited to one chapter.
    /// missionInfo is left unchanged if the chapter has no missions.
    /// </summary>
    public void PreMission(MissionStoryModel storyModel, ref MissionInfo missionInfo)
    {
        var max2 = long.MinValue;
        foreach (var b in storyModel.missions)
            if (b.selectTime > max2)
            {
                missionInfo = b;
                max2 = b.selectTime;
            }
    }

    /// <summary>
    /// Finds the mission just cleared (index curMax - 1) whose passed state has not been shown yet
    /// and pairs it with the mission at curMax. Along the way it marks every older mission as
    /// shown. It returns null when nothing is pending.
    /// </summary>
    public ShowPassedClass CheckShowPassed(EMissionType missionType)
    {
        var curMax = GetCurMax(missionType);
        var missionStories = GetMissionStories(missionType);

        // Both start null. They are set only when the mission at curMax - 1 is found unshown, and
        // they keep its chapter for the cross-chapter case.
        MissionStoryModel preModel = null;
        MissionInfo preInfo = null;
        foreach (var mission in missionStories)
        {
            for (int i = 0; i < mission.missions.Count; i++)
            {
                var info = mission.missions[i];
                // Missions two or more below the frontier are marked shown, so only the latest
                // clear can be reported.
                if (info.index < curMax - 1)
                {
                    info.showPassed = true;
                }

                // Remembered together with its chapter, because the next mission may start a new
                // chapter.
                if (info.index == curMax - 1 && !info.showPassed)
                {
                    preInfo = info;
                    preModel = mission;
                }

                // Missions are walked in index order, so the frontier mission is seen after the
                // cleared one has been recorded.
                if (info.index == curMax && preInfo != null && !preInfo.showPassed)
                {
                    // If the frontier mission is not first in its chapter, the cleared one sits in
                    // the same chapter; otherwise it ended the previous chapter, so the recorded
                    // chapter is used. E.g. at encounter level 11, missions 0-9 are marked,
                    // mission 10 is recorded from chapter one, and mission 11 is entry 0 of
                    // chapter two.
                    if (i != 0)
                    {
                        var result = new ShowPassedClass();
                        result.preModel = mission;
                        result.preInfo = preInfo;
                        result.curModel = mission;
                        result.curInfo = info;
                        // showPassed is not set on preInfo here, so each call returns the same
                        // pair until that flag is set.
                        return result;
                    }
                    else
                    {
                        var result = new ShowPassedClass();
                        result.preModel = preModel;
                        result.preInfo = preInfo;
                        result.curModel = mission;
                        result.curInfo = info;
                        return result;
                    }
                }
            }
        }

        // No mission carries the frontier index, as when the level is past the last mission, so
        // the cleared mission is returned as both the previous and the current one.
        if (preInfo != null && !preInfo.showPassed)
        {
            return new ShowPassedClass()
            {
                preModel = preModel,
                preInfo = preInfo,
                curModel = preModel,
                curInfo = preInfo
            };
        }

        // Null also covers a level of 0, since no mission index equals -1.
        return null;
    }

    /// <summary>
    /// Result of CheckShowPassed: the chapter and mission just cleared, and the chapter and mission
    /// to move to. The pre and cur pairs are the same objects when there is no next mission.
    /// </summary>
    public class ShowPassedClass
    {
        public MissionStoryModel preModel;
        public MissionInfo preInfo;
        public MissionStoryModel curModel;
        public MissionInfo curInfo;
    }

    /// <summary>
    /// After a win, adds one to passTimes of the mission with the current advance index in the
    /// current type; IsJustPass reads this count. Losses and calls outside a TD scene change
    /// nothing.
    /// </summary>
    public void GameOver(bool isWin)
    {
        if (!isWin) return;
        if (GameManager.Instance == null)
            return;
        if (GameManager.Instance.SceneManager_TD == null)
            return;
        var index = GameManager.Instance.SceneManager_TD.currentMission.advance;
        var missionType = GameManager.Instance.SceneManager_TD.currentMission.missionType;
        var models = GetMissionStories(missionType);
        foreach (var model in models)
        {
            // Where is lazy. The break below stops after the first match, so at most one mission
            // per chapter is counted.
            var list = model.missions.Where((missionInfo) => missionInfo.index == index);
            foreach (var info in list)
            {
                info.passTimes++;
                break;
            }
        }
    }
}
