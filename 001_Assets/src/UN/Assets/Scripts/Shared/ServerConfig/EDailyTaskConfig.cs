/*
 * Gives each daily task a fail value of 3 and the cron "0 0 0 * * *", which is midnight every day
 * in six-field cron. The property builds a new dictionary on every read, so changes to a returned
 * dictionary are lost and each read allocates again. Looking up a task that is not listed with the
 * indexer throws KeyNotFoundException.
 */
using System.Collections.Generic;

public static class EDailyTaskConfig
{
    /// <summary>
    /// The names fail and cron come from the property's tuple type; the initializer's unnamed
    /// tuples convert to it.
    /// </summary>
    public static Dictionary<EDailyTask, (int fail, string cron)> configs => new Dictionary<EDailyTask, (int, string)>
    {
        {EDailyTask.daily_limit, (3, "0 0 0 * * *")},
        {EDailyTask.expedition_0, (3, "0 0 0 * * *")},
        {EDailyTask.expedition_1, (3, "0 0 0 * * *")},
        {EDailyTask.expedition_2, (3, "0 0 0 * * *")},
        {EDailyTask.enchantTeam_0, (3, "0 0 0 * * *")},
        {EDailyTask.enchantTeam_1, (3, "0 0 0 * * *")},
        {EDailyTask.enchantTeam_2, (3, "0 0 0 * * *")},
        {EDailyTask.baseGuard_0, (3, "0 0 0 * * *")},
        {EDailyTask.baseGuard_1, (3, "0 0 0 * * *")},
        {EDailyTask.baseGuard_2, (3, "0 0 0 * * *")},
        {EDailyTask.baseGuardIfnt_0, (3, "0 0 0 * * *")},
        {EDailyTask.baseGuardIfnt_1, (3, "0 0 0 * * *")},
        {EDailyTask.baseGuardIfnt_2, (3, "0 0 0 * * *")},
        {EDailyTask.expeditionIfnt_0, (3, "0 0 0 * * *")},
        {EDailyTask.expeditionIfnt_1, (3, "0 0 0 * * *")},
        {EDailyTask.expeditionIfnt_2, (3, "0 0 0 * * *")},
        {EDailyTask.treasureHunter_0, (3, "0 0 0 * * *")},
        {EDailyTask.treasureHunter_1, (3, "0 0 0 * * *")},
        {EDailyTask.treasureHunter_2, (3, "0 0 0 * * *")},
        {EDailyTask.upgradeSkill_0, (3, "0 0 0 * * *")},//个人等级升级
        {EDailyTask.upgradeSkill_1, (3, "0 0 0 * * *")},//全队技能升级
        {EDailyTask.upgradeSkill_2, (3, "0 0 0 * * *")},//指挥技能升级
        {EDailyTask.closeToTeam_0, (3, "0 0 0 * * *")},
        {EDailyTask.closeToTeam_1, (3, "0 0 0 * * *")},
        {EDailyTask.closeToTeamIfnt_0, (3, "0 0 0 * * *")},
        {EDailyTask.closeToTeamIfnt_1, (3, "0 0 0 * * *")},
    };
}
