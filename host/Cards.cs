using System;
using UnityEngine;

/// <summary>
/// The battle's other cards: each card class of the build on its prop prefab, with its servants, as the props'
/// prefabs hold them. Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class BattleCards
{
    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register() { }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template) { }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) { }

    /// <summary>What the battle scene holds besides the common set.</summary>
    public static void Battle(GameObject window) { }
}
