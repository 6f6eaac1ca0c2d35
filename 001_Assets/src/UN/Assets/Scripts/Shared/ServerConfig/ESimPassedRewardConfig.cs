/*
 * Gives Lv0 the cron "0 0 0 * * 1", which is weekday 1 at midnight, rebuilt on each read.
 */
using System.Collections.Generic;

public class ESimPassedRewardConfig
{
    public static Dictionary<ESimPassedReward, string> cornConfigs => new()
    {
        { ESimPassedReward.Lv0, "0 0 0 * * 1"},
    };
}
