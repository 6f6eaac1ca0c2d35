using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes of the boot chain, as Unity's scene files would hold them: objects, their components (the game's
/// classes, found by name as a scene file names its scripts) and the inspector references between them.
/// A component whose class is not in the build is reported and left out.
/// </summary>
public static class Scenes
{
    public const string Title = "Assets/Scenes/Main/Title.unity";
    public const string Entrance = "Assets/Scenes/Main/Entrance.unity";

    private static readonly Assembly Game = AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp") ?? Assembly.Load("Assembly-CSharp");

    private static readonly HashSet<string> Reported = new HashSet<string>();

    public static void Register()
    {
        Engine.RegisterScene(Title, BuildTitle);
        Engine.RegisterScene(Entrance, BuildEntrance);

        // Loading pop-up, shown under the Overlay canvas from GameManager's first FixedUpdate on.
        var loading = Engine.Prefab("Loading");
        Add(loading, "Loading");
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);
    }

    /// <summary>
    /// The persistent managers PersistenceObjectManager instantiates after sign-in (GameManager first; PropManager
    /// lives on the GameManager prefab). Prefabs, so they are assets and not scene objects.
    /// </summary>
    private static List<GameObject> PersistentTemplates()
    {
        var names = new[]
        {
            new[] { "GameManager", "PropManager" }, new[] { "MissionManager" }, new[] { "AdvanceManager" },
            new[] { "TeamManager" }, new[] { "CraftManager" }, new[] { "NpcManager" }, new[] { "BuffManager" },
            new[] { "TaskManager" }, new[] { "CutsceneManager" }, new[] { "DecorationManager" },
            new[] { "InteractEventManager" }, new[] { "CurseManager" }, new[] { "StageManager" },
            new[] { "SkillManager" }, new[] { "AudioManager" }, new[] { "UIManager" },
        };
        var templates = new List<GameObject>();
        foreach (var components in names)
        {
            var prefab = Engine.Prefab(components[0]);
            foreach (var component in components) Add(prefab, component);
            templates.Add(prefab);
        }

        return templates;
    }

    /// <summary>What the chain has reached, for the progress print.</summary>
    public static string Milestone()
    {
        bool Flag(string type, string field) =>
            Game.GetType(type)?.GetField(field, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is true;

        if (Flag("SceneManagerTitle", "isLoadComplete")) return "title done (logo faded), entrance running";
        if (Flag("SceneManagerTitle", "isSdkInit")) return "title: SDK initialised";
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        return string.IsNullOrEmpty(scene) ? "boot" : $"scene {scene}";
    }

    /// <summary>Title: the company logo canvas (logo with CanvasGroup, health text) and SceneManagerTitle.</summary>
    private static void BuildTitle()
    {
        var canvas = new GameObject("TitleCanvas", typeof(RectTransform), typeof(Canvas));
        var logo = new GameObject("CompanyLogo", typeof(RectTransform), typeof(CanvasGroup));
        logo.transform.SetParent(canvas.transform, false);
        var health = new GameObject("HealthText", typeof(RectTransform), typeof(Text));
        health.transform.SetParent(canvas.transform, false);
        var manager = new GameObject("SceneManagerTitle");
        Add(manager, "SceneManagerTitle", ("companyLogo", logo.transform), ("healthText", health.transform));
    }

    /// <summary>Entrance: SceneManagerEntrance with its UI and transit panel, PersistenceObjectManager.</summary>
    private static void BuildEntrance()
    {
        var canvas = new GameObject("EntranceCanvas", typeof(RectTransform), typeof(Canvas));
        GameObject Ui(string name, params Type[] types)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
            go.transform.SetParent(canvas.transform, false);
            return go;
        }

        var loginCanvas = new GameObject("LoginCanvas", typeof(RectTransform), typeof(Canvas));
        var sdkLogin = new GameObject("SdkLogin", typeof(RectTransform), typeof(Button));
        sdkLogin.transform.SetParent(loginCanvas.transform, false);
        var guestLogin = new GameObject("GuestLogin", typeof(RectTransform), typeof(Button));
        guestLogin.transform.SetParent(loginCanvas.transform, false);

        var manager = new GameObject("SceneManagerEntrance");
        var transit = new GameObject("UITransitPanel", typeof(RectTransform));
        transit.transform.SetParent(manager.transform, false);
        Add(transit, "UITransitPanel");
        Add(manager, "SceneManagerEntrance",
            ("backgroundFull", Ui("BackgroundFull").transform),
            ("background", Ui("Background").transform),
            ("storyboard", Ui("Storyboard", typeof(CanvasGroup)).transform),
            ("gameStartBtn", Ui("GameStartBtn", typeof(Button)).transform),
            ("capdaBtn", Ui("CadpaBtn", typeof(Button)).transform),
            ("serviceTip", Ui("ServiceTip", typeof(Text)).GetComponent<Text>()),
            ("sdkLogin", sdkLogin.GetComponent<Button>()),
            ("guestLogin", guestLogin.GetComponent<Button>()));

        var persistence = new GameObject("PersistenceObjectManager");
        Add(persistence, "PersistenceObjectManager", ("persistenceObjs", PersistentTemplates()));
    }

    /// <summary>Adds the game component named typeName and sets its inspector fields.</summary>
    public static Component Add(GameObject go, string typeName, params (string field, object value)[] fields)
    {
        var type = Game.GetType(typeName);
        if (type == null)
        {
            if (Reported.Add(typeName)) Console.WriteLine($"host: {typeName} is not in the build; {go.name} goes without it");
            return null;
        }

        var component = go.AddComponent(type);
        foreach (var (field, value) in fields)
        {
            var info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (info == null) continue;
            if (value is IList list && !info.FieldType.IsInstanceOfType(value))
            {
                var typed = (IList)Activator.CreateInstance(info.FieldType);
                foreach (var item in list) typed.Add(item);
                info.SetValue(component, typed);
            }
            else info.SetValue(component, value);
        }

        return component;
    }
}
