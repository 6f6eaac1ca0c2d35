/*
 * Gives MonthlyCard 90 days and a day-1 midnight monthly cron, rebuilt on every read.
 */
using System.Collections.Generic;

public class ESpecialPrivilegeConfig
{
    public static Dictionary<ESpecialPrivilege, (int days, string cron)> configs => new()
    {
        { ESpecialPrivilege.MonthlyCard, (90, "0 0 0 1 * *")},
    };
}
