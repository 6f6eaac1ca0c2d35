/*
 * Stores the record of one mission clear: star results and clear times for each level, the teams,
 * cards, skills and tech buffs picked, the start and end times, the wave reached, and flags for
 * new and first records. Each read of the total clear time sums the per-level times again.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Sirenix.OdinInspector;

public class FMissionClearInfo
{
    public List<int>     satisfiedStar  = new List<int>();
    public List<float>   lvClearTime    = new List<float>();
    /// <summary>
    /// Returns 0 if lvClearTime is null, so a record with per-level times of 30.5 and 42 gives
    /// 72.5.
    /// </summary>
    public float         totalClearTime {get => lvClearTime?.Sum()??0;}
    public List<ETeamId> pickedTeams    = new List<ETeamId>();
    public List<FCardInfo> pickedCards  = new List<FCardInfo>();
    public List<ESkillId> pickedSkills  = new List<ESkillId>();
    public List<EBuffId>  pickedTechbuffs  = new List<EBuffId>();

    public System.DateTime beginDate;
    public System.DateTime date;
    public bool            bNewRecord;
    public int             clearedWave;

    public bool bFirstClearRecord;   //记录通关进度, 不区分星级
    public bool bFirstAllStarRecord; //记录通关进度, 区分星级-满星有额外奖励

    public FMissionClearInfo()
    {
        satisfiedStar = new List<int>();
        lvClearTime = new List<float>();
        pickedTeams = new List<ETeamId>();
        pickedCards = new List<FCardInfo>();
        pickedSkills = new List<ESkillId>();
        pickedTechbuffs = new List<EBuffId>();
    }
}
