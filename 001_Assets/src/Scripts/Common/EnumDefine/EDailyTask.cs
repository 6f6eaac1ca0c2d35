/// <summary>
/// Values form blocks of a thousand, each being block base plus tier suffix, e.g. upgradeSkill_2 =
/// 4000 + 2; the closeToTeam blocks stop at tier 1, and daily_limit stands apart at -1.
/// </summary>
public enum EDailyTask
{
    daily_limit = -1,

    expedition_0 = 0,
    expedition_1 = 1,
    expedition_2 = 2,

    enchantTeam_0 = 3000,
    enchantTeam_1 = 3001,
    enchantTeam_2 = 3002,

    baseGuard_0 = 8000,
    baseGuard_1 = 8001,
    baseGuard_2 = 8002,

    baseGuardIfnt_0 = 9000,
    baseGuardIfnt_1 = 9001,
    baseGuardIfnt_2 = 9002,

    expeditionIfnt_0 = 1000,
    expeditionIfnt_1 = 1001,
    expeditionIfnt_2 = 1002,

    treasureHunter_0 = 2000,
    treasureHunter_1 = 2001,
    treasureHunter_2 = 2002,

    upgradeSkill_0 = 4000,
    upgradeSkill_1 = 4001,
    upgradeSkill_2 = 4002,

    closeToTeam_0 = 5000,
    closeToTeam_1 = 5001,

    closeToTeamIfnt_0 = 6000,
    closeToTeamIfnt_1 = 6001,
}
