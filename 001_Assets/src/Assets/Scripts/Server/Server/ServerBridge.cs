/*
 * Converts between string ids of the form tid_key and ServerItem objects, storing each parsed id
 * in a static dictionary that later lookups reuse.
 */
using System.Collections.Generic;

/// <summary>
/// 简化Dictionary查询
/// </summary>
public class ServerBridge
{
    //维护一个id与serveritem的缓存
    static Dictionary<string, ServerItem> _ids;

    /// <summary>
    /// 把旧的id转为serverItem
    /// </summary>
    public static ServerItem ToServerItem(string id)
    {
        if (_ids == null)
            _ids = new Dictionary<string, ServerItem>();

        if (_ids.TryGetValue(id, out var serverItem))
            return serverItem;

        // Example: "1001_5" gives Tid 1001 and Key 5. Parts after the second are ignored, and ids
        // that fail to split or parse return null and are not cached.
        var splits = id.Split('_');
        if (splits.Length < 2)
            return null;

        var tid_parse = int.TryParse(splits[0], out var tid);
        var key_parse = int.TryParse(splits[1], out var ke);

        if (!(tid_parse && key_parse))
            return null;

        _ids[id] = new ServerItem
        {
            Tid = tid,
            Key = ke,
        };

        return _ids[id];
    }

    public static string ToId(ServerItem serverItem)
    {
        return $"{serverItem.Tid}_{serverItem.Key}";
    }
}
