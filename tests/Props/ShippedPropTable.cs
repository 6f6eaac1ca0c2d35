using System.Collections;
using System.Reflection;
using UnityEngine;

/// <summary>The program's one prop table (Assets/Public/Data/PropInfo.asset), read fresh: a table an earlier test left in
/// the engine's, AssetsLoader's or PropManager's caches is dropped, as a fresh player process starts with none.</summary>
static class ShippedPropTable
{
    const string Path = "Assets/Public/Data/PropInfo.asset";

    public static void Use()
    {
        const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        var caches = (IList)typeof(Framework.Resource.AssetsLoader).GetField("AssetsCaches", statics).GetValue(null);
        caches.Clear();
        typeof(PropManager).GetField("_propInfos", statics).SetValue(null, null);
        ((IDictionary)typeof(Engine).GetField("s_Assets", statics).GetValue(null)).Remove(Path);
        PropManager.autoReimport = false;
    }
}
