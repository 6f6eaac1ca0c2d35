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
    public const string Camp = "Assets/Scenes/Main/camp_default.unity";

    private static readonly Assembly Game = AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp") ?? Assembly.Load("Assembly-CSharp");

    private static readonly HashSet<string> Reported = new HashSet<string>();

    public static void Register()
    {
        Engine.RegisterScene(Title, BuildTitle);
        Engine.RegisterScene(Entrance, BuildEntrance);
        Engine.RegisterScene(Camp, BuildCamp);

        // Loading pop-up, shown under the Overlay canvas from GameManager's first FixedUpdate on.
        var loading = Engine.Prefab("Loading");
        Add(loading, "Loading");
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);

        // The account SDK's own prefabs under Resources: the loading spinner and the sliding message.
        var sdkLoading = Engine.Prefab("ui_loading");
        Add(sdkLoading, "BraroNia.Services.Accounts.ExtendGameCanvas.UI.UIWindowLoading");
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/ui_loading.prefab", sdkLoading);
        var message = Engine.Prefab("temp_message");
        message.AddComponent<RectTransform>();
        var messageText = new GameObject("Text", typeof(RectTransform), typeof(Text));
        messageText.transform.SetParent(message.transform, false);
        Add(message, "BraroNia.Services.Accounts.Utils.UI.UITempMsg", ("text", messageText.GetComponent<Text>()));
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/temp_message.prefab", message);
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

        var gm = Game.GetType("GameManager")?.GetField("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        var camp = gm?.GetType().GetField("SceneManager_CMP")?.GetValue(gm);
        if (camp is UnityEngine.Object o && o) return "camp registered in GameManager";
        if (gm is UnityEngine.Object g && g) return "persistent managers created (GameManager up)";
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
        // The privacy consent line (a root object: it keeps itself across scenes): its hyperlinked text and the "I agree" toggle.
        var consent = new GameObject("StealthConsent", typeof(RectTransform));
        var consentText = new GameObject("Content", typeof(RectTransform));
        consentText.transform.SetParent(consent.transform, false);
        var consentToggle = new GameObject("ConsentToggle", typeof(RectTransform), typeof(Toggle));
        consentToggle.transform.SetParent(consent.transform, false);
        Add(consent, "StealthConsent", ("ContentText", Add(consentText, "BraroNiaHyperlinkText")),
            ("Toggle", consentToggle.GetComponent<Toggle>()));

        var startBtn = Ui("GameStartBtn", typeof(Button));
        new GameObject("Text", typeof(RectTransform), typeof(Text)).transform.SetParent(startBtn.transform, false);
        startBtn.SetActive(false); // shown by the entrance once the cloud save is loaded
        var announcement = Ui("Announcement");
        Add(announcement, "UIPanel");
        var info = new GameObject("info", typeof(RectTransform), typeof(Text));
        info.transform.SetParent(announcement.transform, false);
        new GameObject("Button", typeof(RectTransform), typeof(Button)).transform.SetParent(announcement.transform, false);
        var notice = Ui("NoticePanel");
        var cadpa = Ui("CadpaInfo");

        var manager = new GameObject("SceneManagerEntrance");
        var transit = new GameObject("UITransitPanel", typeof(RectTransform));
        transit.transform.SetParent(manager.transform, false);
        Add(transit, "UITransitPanel");
        var entrance = Add(manager, "SceneManagerEntrance",
            ("backgroundFull", Ui("BackgroundFull").transform),
            ("background", Ui("Background").transform),
            ("storyboard", Ui("Storyboard", typeof(CanvasGroup), typeof(UnityEngine.Video.VideoPlayer)).transform),
            ("gameStartBtn", startBtn.transform),
            ("capdaBtn", Ui("CadpaBtn", typeof(Button)).transform),
            ("cadpaInfo", Add(cadpa, "UIPanel")),
            ("announcement", announcement.GetComponent(Game.GetType("UIPanel") ?? typeof(Transform))),
            ("noticePanel", Add(notice, "UINoticePanel")),
            ("serviceTip", Ui("ServiceTip", typeof(Text)).GetComponent<Text>()),
            ("sdkLogin", sdkLogin.GetComponent<Button>()),
            ("guestLogin", guestLogin.GetComponent<Button>()));

        // The scene file's persistent listener: Start → SceneManagerEntrance.GameStart(its own transform).
        var gameStart = entrance?.GetType().GetMethod("GameStart");
        if (gameStart != null)
            startBtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                try { gameStart.Invoke(entrance, new object[] { startBtn.transform }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            });

        var persistence = new GameObject("PersistenceObjectManager");
        Add(persistence, "PersistenceObjectManager", ("persistenceObjs", PersistentTemplates()));
    }

    /// <summary>
    /// Camp (start.md §5): main camera with CinemachineBrain and UI camera child, LandManager with its named children,
    /// grid and path graph, UI canvases, PlayerController, BuildManager and SceneManagerCamp with its transit panel.
    /// </summary>
    private static void BuildCamp()
    {
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        Add(camera, "Cinemachine.CinemachineBrain");
        new GameObject("UICamera", typeof(Camera)).transform.SetParent(camera.transform, false);

        var land = new GameObject("LandManager");
        GameObject Child(GameObject parent, string name, params string[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            foreach (var c in components) Add(go, c);
            return go;
        }

        Child(land, "Wall", "UnityEngine.Tilemaps.Tilemap", "UnityEngine.Tilemaps.TilemapCollider2D");
        Child(land, "Bound");
        var bg = Child(land, "BG");
        bg.AddComponent<SpriteRenderer>();
        Child(land, "Buildings");
        Child(land, "NPCs");
        Add(land, "LandManager");

        Add(new GameObject("TerrainGridSystem"), "TGS.TerrainGridSystem");
        Add(new GameObject("AstarPath"), "AstarPath");

        var ui = new GameObject("UIManager");
        var window = new GameObject("UIWindowCanvas", typeof(RectTransform), typeof(Canvas));
        var world = new GameObject("UIWorldCanvas_UI", typeof(RectTransform), typeof(Canvas));
        Add(ui, "UIManager", ("WindowUICanvas", window.transform), ("WorldUICanvas", world.transform));
        Add(window, "WindowCanvasRegister");

        Add(new GameObject("PlayerController"), "PlayerController");
        Add(new GameObject("BuildManager"), "BuildManager");

        var manager = new GameObject("SceneManagerCamp");
        var transit = new GameObject("UITransitPanel", typeof(RectTransform));
        transit.transform.SetParent(manager.transform, false);
        Add(transit, "UITransitPanel");
        Add(manager, "SceneManagerCamp");
    }

    /// <summary>
    /// Acts as the player on the Entrance: presses "sign in" once the login option shows, then Start once it shows.
    /// </summary>
    public static void PlayEntrance()
    {
        if (!_signInPressed && Press("SdkLogin")) _signInPressed = true;
        if (!_pressed && Press("GameStartBtn")) _pressed = true;
    }

    private static bool Press(string name)
    {
        var go = GameObject.Find(name);
        if (go == null || !go.activeInHierarchy) return false;
        Console.WriteLine($"host: pressing {name}");
        go.GetComponent<Button>().onClick.Invoke();
        return true;
    }

    private static bool _signInPressed;
    private static bool _pressed;

    /// <summary>Adds the game component named typeName and sets its inspector fields.</summary>
    public static Component Add(GameObject go, string typeName, params (string field, object value)[] fields)
    {
        var type = Game.GetType(typeName) ?? typeof(Engine).Assembly.GetType(typeName);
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
