/*
 * Holds market settings keyed by EMarketId: per-id counts with a cron, the firstDoubleMarketIds
 * list, month card privilege ranges and fixed free amounts. configs is rebuilt on every read,
 * while the other three are static fields whose single instances are shared and can be changed at
 * runtime.
 */
using System.Collections.Generic;

public static class EMarketIdConfig
{
    public static Dictionary<EMarketId, (int dailyMax, string cron)> configs
    {
        get
        {
            // Crons have six fields, seconds first. "0 0 0 1 * *" is midnight on day 1 of each
            // month, "0 0 0 * * *" is midnight daily and "0 0 0 * * 1" is midnight on weekday 1.
            // Entries with an empty cron, such as the token, rmb and hero-team ids, carry no
            // schedule. -1 appears both with an empty cron and with the monthly cron for
            // diamond2birdfood and the *2birdfood ids.
            var value = new Dictionary<EMarketId, (int dailyMax, string cron)>()
            {

                { EMarketId.misc_birdfood, (200000, "0 0 0 1 * *") },

                { EMarketId.diamond2chest_s_1, (-1, "") },
                { EMarketId.diamond2chest_s_10, (-1, "") },
                { EMarketId.diamond2chest_m_1, (-1, "") },
                { EMarketId.diamond2chest_m_10, (-1, "") },
                { EMarketId.diamond2chest_l_1, (-1, "") },
                { EMarketId.diamond2chest_l_10, (-1, "") },
                { EMarketId.diamond2birdfood, (-1, "0 0 0 1 * *") },
                { EMarketId.diamond2scroll_s, (100, "0 0 0 1 * *") },
                { EMarketId.diamond2scroll_m, (60, "0 0 0 1 * *") },
                { EMarketId.diamond2scroll_l, (40, "0 0 0 1 * *") },
                { EMarketId.diamond2gearWheel_s, (100, "0 0 0 1 * *") },
                { EMarketId.diamond2gearWheel_m, (80, "0 0 0 1 * *") },
  
                { EMarketId.diamond2medal_s, (100, "0 0 0 1 * *") },
                { EMarketId.diamond2medal_m, (80, "0 0 0 1 * *") },
                
                { EMarketId.diamond2ticket, (20, "0 0 0 1 * *") },
                { EMarketId.diamond2warMaster, (2, "") },
                { EMarketId.diamond2deathSquad, (2, "") },
                { EMarketId.diamond2strangeTeam, (2, "") },
                { EMarketId.diamond2mistShadow, (2, "") },
                { EMarketId.diamond2eagleEyes, (2, "") },
                { EMarketId.diamond2magician, (2, "") },
                { EMarketId.diamond2trickMaster, (2, "") },
                { EMarketId.diamond2lightArmy, (2, "") },
                { EMarketId.diamond2doveTeam, (2, "") },

                { EMarketId.ad2diamond, (1, "0 0 0 * * *") },
                { EMarketId.monthCard2diamond, (1, "0 0 0 * * *") },
                { EMarketId.token2diamond_1, (-1, "")},
                { EMarketId.token2diamond_2, (-1, "")},
                { EMarketId.token2diamond_3, (-1, "")},
                { EMarketId.token2diamond_4, (-1, "")},
                { EMarketId.token2diamond_5, (-1, "")},
                { EMarketId.token2diamond_6, (-1, "")},
                { EMarketId.token2monthCard, (-1, "")},
                { EMarketId.token2halfMonthCard, (-1, "")},

                { EMarketId.rmb2token_gp_0, (-1, "")},
                { EMarketId.rmb2token_gp_1, (-1, "")},
                { EMarketId.rmb2token_gp_2, (-1, "")},
                { EMarketId.rmb2token_gp_3, (-1, "")},

                { EMarketId.birdfood2chest_s, (12, "0 0 0 * * 1") },
                { EMarketId.birdfood2chest_m, (6, "0 0 0 * * 1") },
                { EMarketId.birdfood2chest_l, (2, "0 0 0 * * 1") },
                { EMarketId.birdfood2scroll_s, (40, "0 0 0 * * 1") },
                { EMarketId.birdfood2scroll_m, (25, "0 0 0 * * 1") },
                { EMarketId.birdfood2scroll_l, (1, "0 0 0 * * 1") },
                { EMarketId.birdfood2gearWheel_s, (40, "0 0 0 * * 1") },
                { EMarketId.birdfood2gearWheel_m, (30, "0 0 0 * * 1") },
                { EMarketId.birdfood2medal_s, (40, "0 0 0 * * 1") },
                { EMarketId.birdfood2medal_m, (30, "0 0 0 * * 1") },

                { EMarketId.scroll_s2birdfood, (-1, "0 0 0 1 * *")},
                { EMarketId.scroll_m2birdfood, (-1, "0 0 0 1 * *")},
                { EMarketId.scroll_l2birdfood, (-1, "0 0 0 1 * *")},
                { EMarketId.gearWheel_s2birdfood, (-1, "0 0 0 1 * *")},
                { EMarketId.gearWheel_m2birdfood, (-1, "0 0 0 1 * *")},
                { EMarketId.medal_s2birdfood, (-1, "0 0 0 1 * *")},
                { EMarketId.medal_m2birdfood, (-1, "0 0 0 1 * *")},

            };
            return value;
        }
    }

    /// <summary>
    /// Shared mutable array; writing into it changes the list for every reader.
    /// </summary>
    public static EMarketId[] firstDoubleMarketIds = new[]
    {
        EMarketId.token2diamond_1,
        EMarketId.token2diamond_2,
        EMarketId.token2diamond_3,
        EMarketId.token2diamond_4,
        EMarketId.token2diamond_5,
        EMarketId.token2diamond_6,
    };
    
    /// <summary>
    /// Both entries map to the same MonthlyCard privilege and differ only in day range and
    /// scoreMax; e.g. token2halfMonthCard spans 5 to 15 days with scoreMax 200.
    /// </summary>
    public static Dictionary<EMarketId, (ESpecialPrivilege id, int dayMin, int dayMax, int scoreMax)> monthCardConfig = new() {
        { EMarketId.token2halfMonthCard, (ESpecialPrivilege.MonthlyCard,5,15,200)},
        { EMarketId.token2monthCard, (ESpecialPrivilege.MonthlyCard,10,30,500)},
    };
    
    /// <summary>
    /// Only these two ids have an entry; looking up any other with the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<EMarketId, int> freeConfigs = new()
    {
        { EMarketId.ad2diamond , 5},
        { EMarketId.monthCard2diamond , 100},
    };
}
