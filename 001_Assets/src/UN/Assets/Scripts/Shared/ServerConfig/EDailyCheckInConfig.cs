/*
 * Maps check-in entries to six-field cron strings with seconds first. Every entry here is midnight
 * daily.
 */
using System.Collections.Generic;

public class EDailyCheckInConfig
{
    /// <summary>
    /// Like timeConfigs, this builds a new dictionary on each read, so edits to a returned one are
    /// not kept.
    /// </summary>
    public static Dictionary<EDailyCheckIn, string> cornConfigs => new ()
    {
        { EDailyCheckIn.MonthlyCard30Days, "0 0 0 * * *"},
    };    
    
    public static Dictionary<EDailyCheckIn, string> timeConfigs => new ()
    {
        { EDailyCheckIn.Day1, "0 0 0 * * *"},
        { EDailyCheckIn.Day2, "0 0 0 * * *" },
        { EDailyCheckIn.Day3, "0 0 0 * * *" },
        { EDailyCheckIn.Day4, "0 0 0 * * *" },
        { EDailyCheckIn.Day5, "0 0 0 * * *" },
        { EDailyCheckIn.Day6, "0 0 0 * * *" },
        { EDailyCheckIn.Day7, "0 0 0 * * *" },
    };
}
