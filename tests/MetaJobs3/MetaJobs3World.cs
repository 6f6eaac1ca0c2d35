using System;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

// Shared setup of the MetaJobs3 tests: a clean engine, the config tables loaded as the title does and a fresh local
// player answered by the local server (ApiPlayerData and the server config table) while no PlayerData service is wired.
static class MetaJobs3World
{
    const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

    public static void Reset([CallerFilePath] string here = "")
    {
        Engine.Reset();
        // the data files sit at the repo root; tests may run from an artifacts folder outside the checkout
        typeof(Engine).GetField("s_RepoRoot", Static).SetValue(null, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..")));
        G.isEnteredFromTitle = false;
        G.isEnteredFromOther = true;
        SdkManager.service = null;
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", null);
        foreach (var f in new[] { "_player", "_data", "_payment" }) typeof(SdkManager).GetField(f, Static).SetValue(null, null);
        SaveEx.Save(nameof(ApiPlayerData), (ApiPlayerData)null, nameof(ApiPlayerData));
        SaveEx.Save(RequestQueue.kSaveKey, new RequestQueue(), RequestQueue.kSaveKey);
        RequestSyncProcessor.instance = null;
        SdkManager.Player.isFetched = false;
        Tables.Refresh();
        ShippedPropTable.Use();
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", Engine.Prefab("Loading").AddComponent<Loading>().gameObject);
        new GameObject("GameManager").AddComponent<GameManager>();
    }

    public static int Count(Enum id) => SdkManager.Player.GetValue(id);

    /// <summary>Adds items to the player as the debug console does.</summary>
    public static void Give(Enum id, int cnt)
    {
        var item = id.ToServer(0);
        DebugCommands.AddItem($"{item.Tid}_{item.Key}", cnt);
    }

    public static T Run<T>(IObservable<T> request) => Run(request.ToTask());

    public static T Run<T>(Task<T> task)
    {
        for (var i = 0; i < 1000 && !task.IsCompleted; i++) { Engine.Step(); Thread.Sleep(5); }
        return task.Result;
    }
}
