/*
 * Exposes achievement counters as static get-only properties, each resolved through
 * EnumDataTable.GetCntProperty from an EAchievement value, and callers use the returned
 * IntProperty. Single counters sit beside dictionary properties that map a stage, a team, or a
 * team and a stage to the matching counter. Every property is expression-bodied, so each read
 * repeats the lookup and the dictionary properties build new dictionaries on every access. Nothing
 * is cached or initialised in this class.
 */
using System.Collections.Generic;
using Framework.Resource;
using UnityEngine;

/// <summary>
/// 成就统计
/// </summary>
public static class AchieveManager
{
    #region Desert

    /// <summary>
    /// Counter for the ReductionBirdfood achievement, grouped under the desert region. It is
    /// resolved again on each read, so a caller that uses it several times can keep the returned
    /// IntProperty in a local.
    /// </summary>
    public static IntProperty reductionBirdfood => EnumDataTable.GetCntProperty(EAchievement.ReductionBirdfood);

    #endregion


    #region Snowfield


    /// <summary>
    /// Counter for LowHeartPassed, grouped under the snowfield region. Like every member here, it
    /// is a get-only property that calls GetCntProperty each time it is read.
    /// </summary>
    public static IntProperty lowHeartPassed => EnumDataTable.GetCntProperty(EAchievement.LowHeartPassed);

    #endregion


    #region Common

    /// <summary>
    /// 无伤通关次数
    /// </summary>
    public static IntProperty perfectAdvance => EnumDataTable.GetCntProperty(EAchievement.PerfectAdvance);

    /// <summary>
    /// 无限难度通关次数
    /// </summary>
    public static IntProperty infinityBattle => EnumDataTable.GetCntProperty(EAchievement.InfinityBattle);

    /// <summary>
    /// 挑战关卡遇到的boss次数
    /// </summary>
    public static IntProperty defeatBossTimes => EnumDataTable.GetCntProperty(EAchievement.DefeatBossTimes);

    /// <summary>
    /// 挑战关卡遭遇海盗敌人的次数(海盗船长 海底猎犬)
    /// </summary>
    public static IntProperty defeatPirateTimes => EnumDataTable.GetCntProperty(EAchievement.DefeatPirateTimes);

    /// <summary>
    /// 击败沙漠神次数(隐形小怪 沙漠女神 沙漠神)
    /// </summary>
    public static IntProperty defeatDesertGodTimes => EnumDataTable.GetCntProperty(EAchievement.DefeatDesertGodTimes);

    /// <summary>
    /// 完成所有部署升级次数
    /// </summary>
    public static IntProperty installationFullLevel => EnumDataTable.GetCntProperty(EAchievement.InstallationFullLevel);

    /// <summary>
    /// 解锁图鉴珍藏次数
    /// </summary>
    public static IntProperty treasureUnlock => EnumDataTable.GetCntProperty(EAchievement.TreasureUnlock);

    /// <summary>
    /// 进行露营的次数
    /// </summary>
    public static IntProperty campScene => EnumDataTable.GetCntProperty(EAchievement.CampScene);

    /// <summary>
    /// 解锁所有npc次数
    /// </summary>
    public static IntProperty npcUnlock => EnumDataTable.GetCntProperty(EAchievement.NpcUnlock);

    /// <summary>
    /// 使用得意的武器装扮次数
    /// </summary>
    public static IntProperty teamSkin => EnumDataTable.GetCntProperty(EAchievement.TeamSkin);

    /// <summary>
    /// Maps each of the four stages (sea, desert, snowfield and swamp) to its enemy-unlock counter.
    /// A new dictionary is built on each read, so adding or removing entries in the result has no
    /// effect on the next caller. Indexing it with any other EStage throws KeyNotFoundException, so
    /// use TryGetValue where the stage may fall outside these four.
    /// </summary>
    public static Dictionary<EStage, IntProperty> enemyUnlock => new Dictionary<EStage, IntProperty>
    {
        { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.SeaEnemyUnlock) },
        { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.DesertEnemyUnlock) },
        { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.SnowfieldEnemyUnlock) },
        { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.SwampEnemyUnlock) }
    };

    /// <summary>
    /// Maps each of the nine teams to its team-level counter; for example, ETeamId.eagleEyes maps
    /// to EagleEyes_TeamLevel. Like enemyUnlock, it is rebuilt on every access, so a loop over
    /// several teams should read it once into a local rather than through repeated property reads.
    /// </summary>
    public static Dictionary<ETeamId, IntProperty> teamLevel => new Dictionary<ETeamId, IntProperty>
    {
        { ETeamId.warMaster, EnumDataTable.GetCntProperty(EAchievement.WarMaster_TeamLevel) },
        { ETeamId.deathSquad, EnumDataTable.GetCntProperty(EAchievement.DeathSquad_TeamLevel) },
        { ETeamId.strangeTeam, EnumDataTable.GetCntProperty(EAchievement.StrangeTeam_TeamLevel) },
        { ETeamId.mistShadow, EnumDataTable.GetCntProperty(EAchievement.MistShadow_TeamLevel) },
        { ETeamId.eagleEyes, EnumDataTable.GetCntProperty(EAchievement.EagleEyes_TeamLevel) },
        { ETeamId.magician, EnumDataTable.GetCntProperty(EAchievement.Magician_TeamLevel) },
        { ETeamId.trickMaster, EnumDataTable.GetCntProperty(EAchievement.TrickMaster_TeamLevel) },
        { ETeamId.lightArmy, EnumDataTable.GetCntProperty(EAchievement.LightArmy_TeamLevel) },
        { ETeamId.doveTeam, EnumDataTable.GetCntProperty(EAchievement.DoveTeam_TeamLevel) }
    };

    /// <summary>
    /// Uses the same nine team keys as teamLevel, each mapped to that team's Advance counter, and a
    /// team outside these nine throws on an indexer lookup. Any code that walks one of these team
    /// dictionaries and indexes another with the same key depends on the key sets staying in step.
    /// </summary>
    public static Dictionary<ETeamId, IntProperty> teamAdvance => new Dictionary<ETeamId, IntProperty>
    {
        { ETeamId.warMaster, EnumDataTable.GetCntProperty(EAchievement.WarMaster_Advance) },
        { ETeamId.deathSquad, EnumDataTable.GetCntProperty(EAchievement.DeathSquad_Advance) },
        { ETeamId.strangeTeam, EnumDataTable.GetCntProperty(EAchievement.StrangeTeam_Advance) },
        { ETeamId.mistShadow, EnumDataTable.GetCntProperty(EAchievement.MistShadow_Advance) },
        { ETeamId.eagleEyes, EnumDataTable.GetCntProperty(EAchievement.EagleEyes_Advance) },
        { ETeamId.magician, EnumDataTable.GetCntProperty(EAchievement.Magician_Advance) },
        { ETeamId.trickMaster, EnumDataTable.GetCntProperty(EAchievement.TrickMaster_Advance) },
        { ETeamId.lightArmy, EnumDataTable.GetCntProperty(EAchievement.LightArmy_Advance) },
        { ETeamId.doveTeam, EnumDataTable.GetCntProperty(EAchievement.DoveTeam_Advance) },
    };

    /// <summary>
    /// A two-level table that maps a team, then a stage, to that pairing's infinity-mode counter,
    /// giving nine teams by four stages, or 36 counters. For example,
    /// teamInfinity[ETeamId.magician][EStage.swamp] resolves to Magician_Swamp_Infinity. Every read
    /// constructs the outer dictionary and all nine inner ones and makes 36 GetCntProperty calls,
    /// even when only one entry is wanted, so store the result in a local when reading several
    /// entries. Both levels throw KeyNotFoundException for a team or stage that is not listed.
    /// </summary>
    public static Dictionary<ETeamId, Dictionary<EStage, IntProperty>> teamInfinity =>
        new Dictionary<ETeamId, Dictionary<EStage, IntProperty>>
        {
            {
                ETeamId.warMaster, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.WarMaster_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.WarMaster_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.WarMaster_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.WarMaster_Swamp_Infinity) }
                }
            },
            {
                ETeamId.deathSquad, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.DeathSquad_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.DeathSquad_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.DeathSquad_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.DeathSquad_Swamp_Infinity) }
                }
            },
            {
                ETeamId.strangeTeam, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.StrangeTeam_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.StrangeTeam_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.StrangeTeam_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.StrangeTeam_Swamp_Infinity) }
                }
            },
            {
                ETeamId.mistShadow, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.MistShadow_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.MistShadow_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.MistShadow_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.MistShadow_Swamp_Infinity) }
                }
            },
            {
                ETeamId.eagleEyes, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.EagleEyes_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.EagleEyes_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.EagleEyes_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.EagleEyes_Swamp_Infinity) }
                }
            },
            {
                ETeamId.magician, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.Magician_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.Magician_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.Magician_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.Magician_Swamp_Infinity) }
                }
            },
            {
                ETeamId.trickMaster, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.TrickMaster_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.TrickMaster_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.TrickMaster_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.TrickMaster_Swamp_Infinity) }
                }
            },
            {
                ETeamId.lightArmy, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.LightArmy_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.LightArmy_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.LightArmy_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.LightArmy_Swamp_Infinity) }
                }
            },
            {
                ETeamId.doveTeam, new Dictionary<EStage, IntProperty>
                {
                    { EStage.sea, EnumDataTable.GetCntProperty(EAchievement.DoveTeam_Sea_Infinity) },
                    { EStage.desert, EnumDataTable.GetCntProperty(EAchievement.DoveTeam_Desert_Infinity) },
                    { EStage.snowfield, EnumDataTable.GetCntProperty(EAchievement.DoveTeam_Snowfield_Infinity) },
                    { EStage.swamp, EnumDataTable.GetCntProperty(EAchievement.DoveTeam_Swamp_Infinity) }
                }
            }
        };

    #endregion
}
