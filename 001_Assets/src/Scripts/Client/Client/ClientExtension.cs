/*
 * Maps client enum types to server table ids and converts enum values into ServerItem objects.
 * Tids come from the fixed typeTids table, while keys and counts come from
 * EnumDataTable.enumItems. Those lookups therefore need the table refreshed and the enum value
 * tagged.
 */
using System;
using System.Collections.Generic;
using Cfg;
using Cfg.Enum;

public static class ClientExtension
{
    private static Dictionary<Type, int> _typeTids;

    /// <summary>
    /// Built once on first access; EnumDataTable.Refresh walks these entries to tag configuration
    /// rows.
    /// </summary>
    public static Dictionary<Type, int> typeTids => _typeTids ??= new Dictionary<Type, int>
    {
        { typeof(EAchievement), 2 },
        { typeof(EAdvanceEndGameWave), 28 },
        { typeof(EAdvPassedReward), 29 },
        { typeof(EBuffId), 24 },
        { typeof(ECommonTask), 27 },
        { typeof(EDailyCheckIn), 18 },
        { typeof(EDailyTask), 23 },
        { typeof(EFirstChargeType), 3 },
        { typeof(EInfinityAdvanceLv), 4 },
        { typeof(EMainTask), 20 },
        { typeof(EMainTaskProgress), 19 },
        { typeof(EMarketId), 25 },
        { typeof(EMaxAdvanceLv), 5 },
        { typeof(EMissionType), 6 },
        { typeof(EPlayerUpgrade), 7 },
        { typeof(EPropId), 8 },
        { typeof(EResearchType), 9 },
        { typeof(EScene), 10 },
        { typeof(EServerTeamId), 17 },
        { typeof(ESimPassedReward), 30 },
        { typeof(ESpecialPrivilege), 26 },
        { typeof(EStockType), 11 },
        { typeof(ETaskType), 12 },
        { typeof(ETeamId), 13 },
        { typeof(ETeamSelectMode), 14 },
        { typeof(ETeamSkin), 15 }
    };

    /// <summary>
    /// Each tid lookup returns -1 for an enum type not in typeTids.
    /// </summary>
    public static int GetServerTid<T>() where T : Enum => typeTids.GetValueOrDefault(typeof(T), -1);
    /// <summary>
    /// Uses the runtime type, so a value typed as System.Enum still resolves to its concrete enum's
    /// tid.
    /// </summary>
    public static int GetServerTid<T>(T obj) where T : Enum => obj == null ? -1 : GetServerTid(obj.GetType());
    public static int GetServerTid(Type type) => typeTids.GetValueOrDefault(type, -1);

    public static int GetServerTid(ServerItem serverItem)
    {
        return serverItem.Tid;
    }

    /// <summary>
    /// Throws when the value has no entry in enumItems instead of returning a default key.
    /// </summary>
    public static int GetServerKey<T>(T obj) where T : Enum
    {
        if (EnumDataTable.enumItems.TryGetValue(obj, out var item))
        {
            return item.Key;
        }

        throw new Exception($"GetServerKey failed: {obj}");
    }

    public static int GetServerCnt<T>(T obj) where T : Enum
    {
        if (EnumDataTable.enumItems.TryGetValue(obj, out var item))
        {
            return item.Cnt;
        }

        throw new Exception($"GetServerCnt failed: {obj}");
    }

    /// <summary>
    /// Reads max from the configuration row found by tid and key; an unknown value throws inside
    /// GetServerKey.
    /// </summary>
    public static int GetServerLimit<T>(T obj) where T : Enum
    {
        return EnumDataTable.GetEnumConfig(GetServerTid(obj), GetServerKey(obj)).max;
    }

    public static ServerItem ToServer<T>(this T obj) where T : Enum
    {
        // Takes the count from enumItems, which throws for an unknown value before the tid check
        // in the overload below is reached.
        var cnt = GetServerCnt(obj);
        return obj.ToServer(cnt);
    }

    public static ServerItem ToServer<T>(this T obj, int cnt) where T : Enum
    {
        var tid = GetServerTid(obj);
        // An unmapped enum type yields null instead of an item.
        if (tid == -1)
        {
            return null;
        }

        var key = GetServerKey(obj);
        return new ServerItem
        {
            Tid = tid, Key = key, Cnt = cnt
        };
    }
}
