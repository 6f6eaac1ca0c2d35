using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// Shared setup of the MetaJobs2 tests: a clean engine, the tables loaded as the title does, a fresh local player and
// the managers the persistent-manager prefab holds.
public static class MetaJobs2Fixture
{
    const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

    public static GameManager Managers([CallerFilePath] string here = "")
    {
        Engine.Reset();
        // data files sit at the repo root; the tests may run from an artifacts folder outside the checkout
        typeof(Engine).GetField("s_RepoRoot", Static).SetValue(null, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..")));
        G.isEnteredFromTitle = false;
        G.isEnteredFromOther = true;
        typeof(SdkManager).GetField("_player", Static).SetValue(null, null);
        SaveEx.Save(nameof(ApiPlayerData), (ApiPlayerData)null, nameof(ApiPlayerData));
        Tables.Refresh();
        new GameObject("TeamManager").AddComponent<TeamManager>(); // the player sync asks it for card teams
        new GameObject("UIManager").AddComponent<UIManager>();
        return new GameObject("GameManager").AddComponent<GameManager>();
    }

    /// <summary>A child GameObject under parent, as the prefab holds it.</summary>
    public static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}
