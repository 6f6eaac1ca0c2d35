using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// For the rules tests' small worlds (after Engine.Reset): the data files at the repo root, no server wired (the SDK
/// answers through a fresh local player, no queued requests), the config tables and the shipped prop table loaded.
/// </summary>
static class LocalPlayer
{
    public static void Reset([CallerFilePath] string here = "")
    {
        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
        // tests may run from an artifacts folder outside the checkout
        typeof(Engine).GetField("s_RepoRoot", Static).SetValue(null, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..")));
        SdkManager.service = null;
        System.Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", null);
        foreach (var f in new[] { "_player", "_data", "_payment", "_debugClient", "_mail" }) typeof(SdkManager).GetField(f, Static).SetValue(null, null);
        SdkManager.localMails = null;
        SaveEx.Save(nameof(ApiPlayerData), (ApiPlayerData)null, nameof(ApiPlayerData));
        SaveEx.Save(RequestQueue.kSaveKey, new RequestQueue(), RequestQueue.kSaveKey);
        RequestSyncProcessor.instance = null;
        SdkManager.Player.isFetched = false;
        Tables.Refresh();
        ShippedPropTable.Use();
    }
}
