using UnityEngine;

// Shared setup of the player-upgrade tests: a clean engine, the tables loaded as the title does, a fresh local player and
// the managers the persistent-manager prefab holds.
public static class PlayerUpgradeFixture
{
    public static GameManager Managers()
    {
        Engine.Reset();
        G.isEnteredFromTitle = false;
        G.isEnteredFromOther = true;
        LocalPlayer.Reset();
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
