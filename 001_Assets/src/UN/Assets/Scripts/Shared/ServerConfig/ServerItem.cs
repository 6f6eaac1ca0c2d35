/*
 * Builds one int id as tid * 1000000 + key, from an enum via its type's tid or from an
 * IServerItem.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public static class ServerItemExtension
{
    /// <summary> 枚举类型中从101000001开始的id </summary>
    public static int GetUniqueId(this Enum target) => GetUniqueId(ClientExtension.typeTids[target.GetType()], Convert.ToInt32(target));

    /// <summary> IServerItem中 tid*1000000+key 的id </summary>
    public static int GetUniqueId(this IServerItem target) => GetUniqueId(target.tid, target.key);

    public static int GetUniqueId(int tid, int key)
    {
        // Keys must stay below 1000000 to keep ids distinct, and a tid above 2147 overflows int;
        // e.g. tid 3 and key 7 give 3000007.
        return tid * 1000000 + key;
    }
}
