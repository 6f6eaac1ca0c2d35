/*
 * Small helpers that turn config values into strings and parse tid_key identifiers into cached
 * ServerItem objects.
 */
using System;
using System.Collections.Generic;

public static class ConfigsUtil
{
    private static Dictionary<string, ServerItem> _ids;

    /// <summary>
    /// Maps true to TRUE and false to an empty string.
    /// </summary>
    public static string T(this bool b)
    {
        return b ? "TRUE" : string.Empty;
    }

    public static string TagsToString(List<string> tags, bool bTest)
    {
        var s = string.Join(',', tags);
        if (bTest && tags.Contains("dev"))
        {
            // With bTest set, a dev tag replaces the whole joined string.
            s = "##";
        }

        return s;
    }

    public static ServerItem ToEnum(string id)
    {
        if (_ids == null)
        {
            _ids = new();
        }

        if (_ids.TryGetValue(id, out var result))
        {
            return result;
        }

        // Expects tid and key as the first two underscore-separated parts; for example, 8_3 gives
        // Tid 8 and Key 3, and any further parts are ignored.
        var items = id.Split('_');
        if (items.Length < 2)
        {
            return null;
        }

        var bTid = int.TryParse(items[0], out var tid);
        var bKey = int.TryParse(items[1], out var key);
        // Strings that fail to parse return null and are not cached, so they are parsed again on
        // each call.
        if (!bTid || !bKey)
        {
            return null;
        }

        _ids[id] = new ServerItem
        {
            Tid = tid, Key = key
        };
        return _ids[id];
    }
}
