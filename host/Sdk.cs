using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The entrance's notice board and version dialog and the SDK's own views, as the SDK's Resources and the scenes hold them.
/// Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class SdkViews
{
    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register() { }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template) { }

    /// <summary>What the entrance scene holds besides the common set (canvas is its EntranceCanvas).</summary>
    public static void Entrance(GameObject canvas) { }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) { }

    /// <summary>What the battle scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Battle(GameObject window) { }
}
