using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// Shared setup of the MetaJobs tests: a clean engine, the config tables loaded as the title does, a fresh local player
// (SdkManager answers through ApiPlayerData when no PlayerData server is wired) and the managers the meta jobs go through.
static class MetaJobsWorld
{
    const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

    public static void Reset([CallerFilePath] string here = "")
    {
        Engine.Reset();
        // the data files sit at the repo root; tests may run from an artifacts folder outside the checkout
        var root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));
        typeof(Engine).GetField("s_RepoRoot", Static).SetValue(null, root);
        G.isEnteredFromTitle = false;
        G.isEnteredFromOther = true;
        SdkManager.service = null;
        typeof(SdkManager).GetField("_player", Static).SetValue(null, null);
        SaveEx.Save(nameof(ApiPlayerData), (ApiPlayerData)null, nameof(ApiPlayerData));
        foreach (var f in new[] { "_data", "_debugClient" }) typeof(SdkManager).GetField(f, Static).SetValue(null, null);
        SaveEx.Save(RequestQueue.kSaveKey, new RequestQueue(), RequestQueue.kSaveKey);
        RequestSyncProcessor.instance = null;
        SdkManager.Player.isFetched = false;
        Tables.Refresh();
        var props = ScriptableObject.CreateInstance<LubanPropAsset>();   // the prop table rows the meta jobs touch
        props.propInfos.Add(new PropInfo { id = EPropId.misc_diamond, flags = EPropFlags.Misc, key = "diamond" });
        Engine.RegisterAsset("Assets/Public/Data/PropInfo.asset", props);
        typeof(PropManager).GetField("_propInfos", Static).SetValue(null, null);
        PropManager.autoReimport = false;
    }

    public static GameManager Game() => Make<GameManager>("GameManager");

    public static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

    public static int Count(Enum id) => SdkManager.Player.GetValue(id);
}
