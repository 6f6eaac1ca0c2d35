public enum EDailyTaskId
{
    // 新任务ID
    expedition = 0,        // 单次远征
    expeditionIfnt = 1,    // 单次无限探险
    treasureHunter = 2,    // 单次探险
    enchantTeam = 3,       // 进行n次附魔
    upgradeSkill = 4,      // 升级天赋   
    closeToTeam = 5,       // 有一支特种兵小队满级
    closeToTeamIfnt = 6,   // 有一支特种兵小队Z满级

    // 其他
    dpct_aimElite = 7,     // 击杀n次主动出击中的精英怪

    // 家园相关
    baseGuard = 8,         // 在家园中使用n次添加士兵
    baseGuardIfnt = 9,     // 在家园中在无限模式中使用n次添加士兵
}
