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
    /// <summary>The battle scene of the first encounter (GameSceneManager loads "Assets/Scenes/Main/" + EScene + ".unity").</summary>
    public const string Battle = "Assets/Scenes/Main/sea_td.unity";
    /// <summary>The encounters' plain battle manager prefab (AdvanceManager's path list for encounters 2 on).</summary>
    public const string PropTable = "Assets/Public/Data/PropInfo.asset";
    /// <summary>The first team's cards (first tier): the arrow tower and the artillery.</summary>
    public static readonly EPropId[] FirstTeamCards = BattleLevel.FirstTeamCards;
    public const string BattleManager = "Assets/Prefabs/SceneManager/Encounter/sea_td_0.prefab";

    private static readonly Assembly Game = AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp") ?? Assembly.Load("Assembly-CSharp");

    private static readonly HashSet<string> Reported = new HashSet<string>();

    public static void Register()
    {
        Engine.RegisterScene(Title, BuildTitle);
        Engine.RegisterScene(Entrance, BuildEntrance);
        Engine.RegisterScene(Camp, BuildCamp);
        Engine.RegisterScene(Battle, BuildBattle);
        Engine.RegisterAsset(BattleManager, BattleManagerTemplate());

        // Loading pop-up, shown under the Overlay canvas from GameManager's first FixedUpdate on.
        var loading = Engine.Prefab("Loading");
        Add(loading, "Loading");
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);

        // The "syncing" tip shown on the Top canvas while requests are in flight.
        var syncTips = Engine.Prefab("SyncTips");
        Add(syncTips, "SyncTips");
        Engine.RegisterAsset("Assets/Prefabs/Others/SyncTips.prefab", syncTips);

        // BuffManager's card buff table (a ScriptableObject; no card has a buff until the camp or a battle adds one).
        var cardBuffs = Game.GetType("CardBuffDatas");
        if (cardBuffs != null)
            Engine.RegisterAsset("Assets/Prefabs/Res/ScriptableObject/CardData/CardBuffDatas.asset",
                ScriptableObject.CreateInstance(cardBuffs));

        // The level announcement banner the camp and battles create on arrival (UIManager.CreatePanel).
        var announce = Engine.Prefab("UIAnnouncePanel");
        announce.AddComponent<RectTransform>();
        announce.AddComponent<CanvasGroup>();
        announce.AddComponent<DG.Tweening.DOTweenSequence>();
        GameObject Part(string name, params Type[] types)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
            go.transform.SetParent(announce.transform, false);
            return go;
        }
        Add(announce, "UIAnnouncePanel", ("bg", Part("bg", typeof(Image)).GetComponent<Image>()),
            ("level", Part("level", typeof(Text)).GetComponent<Text>()), ("desc", Part("desc", typeof(Text)).GetComponent<Text>()),
            ("graphic", Part("graphic", typeof(Spine.Unity.SkeletonGraphic)).GetComponent<Spine.Unity.SkeletonGraphic>()),
            ("canvasGroup", announce.GetComponent<CanvasGroup>()));
        Engine.RegisterAsset("Assets/Prefabs/UI/UIAnnouncePanel.prefab", announce);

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

        // Each area's prefabs and data (one file an area).
        BattleLevel.Register();
        BattleCards.Register();
        BattleFx.Register();
        BattleHud.Register();
        Teams.Register();
        CampPanels.Register();
        CampEvents.Register();
        SdkViews.Register();
        Tutorial.Register();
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
            new[] { "CurseManager" }, new[] { "StageManager" },
            new[] { "SkillManager" }, new[] { "AudioManager" }, new[] { "UIManager" },
        };
        var templates = new List<GameObject>();
        foreach (var components in names)
        {
            var prefab = Engine.Prefab(components[0]);
            foreach (var component in components) Add(prefab, component);
            templates.Add(prefab);
        }

        // The entrance's screen tip (ShowInfo, e.g. an upgrade's unlock as the entrance replays the items held): made with the
        // managers after UIManager (the entrance's own objects wake before it), a window canvas whose register hands UIManager
        // the tip, with the event manager (no events) the register reads; the camp's or a battle's event manager replaces it.
        var tips = Engine.Prefab("UIEntranceWindowCanvas");
        tips.AddComponent<RectTransform>();
        tips.AddComponent<Canvas>();
        Add(tips, "InteractEventManager");
        Add(tips, "WindowCanvasRegister");
        BattleLevel.Tips(tips);
        templates.Add(tips);

        // What the managers' prefabs hold besides the component: CutsceneManager's cutscene camera and target group,
        // AudioManager's mixer (TaskManager's tasks: host/Camp.cs; InteractEventManager is a scene object of the camp
        // and the battles: CampEvents).
        GameObject Template(string name) => templates.First(t => t.name == name);
        ChildOf(Template("CutsceneManager"), "CutsceneCamera", "Cinemachine.CinemachineVirtualCamera");
        ChildOf(Template("CutsceneManager"), "TargetGroup", "Cinemachine.CinemachineTargetGroup");
        var audio = Template("AudioManager").GetComponent(Game.GetType("AudioManager") ?? typeof(Transform));
        audio?.GetType().GetField("mixer")?.SetValue(audio, new UnityEngine.Audio.AudioMixer());

        // GameManager's prefab values: the player-upgrade values it saves under their own names (the home base's
        // starting heart is 10, as HomeBaseController's own default; every bonus starts at none).
        var gm = Template("GameManager").GetComponent<GameManager>();
        foreach (var field in typeof(GameManager).GetFields())
            if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(InstantlySaveLoadValue<>)
                && field.GetValue(gm) == null && !field.IsDefined(typeof(HideInInspector), false)) // hidden ones GameManager's Awake fills
            {
                var valueType = field.FieldType.GetGenericArguments()[0];
                var start = field.Name == "homeBaseInitHeart" ? 10 : valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
                field.SetValue(gm, Activator.CreateInstance(field.FieldType, field.Name, start, SyncMode.Save, null));
            }

        // PropManager's prop prefabs by id (on the GameManager prefab), loaded by path (BattleLevel.Managers adds them).
        var propManager = Template("GameManager").GetComponent<PropManager>();
        propManager.idPropDict = new Dictionary<EPropId, Prop>();
        propManager.idPropPathDict = new Dictionary<EPropId, string>();

        // UIManager's world-UI prefabs a home base asks for: its HP bar, craft progress bar and off-screen hit indicator.
        var ui = Template("UIManager").GetComponent<UIManager>();
        var slider = Engine.Prefab("UISlider");
        slider.AddComponent<RectTransform>();
        var sliderBg = new GameObject("bg", typeof(RectTransform));
        sliderBg.transform.SetParent(slider.transform, false);
        new GameObject("bar", typeof(RectTransform), typeof(Image)).transform.SetParent(sliderBg.transform, false);
        var sliderInfo = new GameObject("info", typeof(RectTransform), typeof(Text));
        sliderInfo.transform.SetParent(slider.transform, false);
        ui.UISliderPrefab = slider.AddComponent<UISlider>();
        ui.UISliderPrefab.detailInfo = sliderInfo.GetComponent<Text>();
        var progress = Engine.Prefab("UICraftProgress");
        progress.AddComponent<RectTransform>();
        foreach (var part in new[] { "DetailText", "Bar", "Image" })
        {
            var child = new GameObject(part, typeof(RectTransform));
            child.transform.SetParent(progress.transform, false);
            if (part == "DetailText") child.AddComponent<Text>(); else child.AddComponent<Image>();
        }
        ui.UICraftProgressPrefab = progress.AddComponent<UICraftProgress>();
        var hit = Engine.Prefab("UIHomebaseHitIndicator");
        hit.AddComponent<RectTransform>();
        foreach (var part in new[] { "HitIcon", "Arrow" })
            new GameObject(part, typeof(RectTransform), typeof(Image)).transform.SetParent(hit.transform, false);
        ui.UIHomebaseHitIndicatorPrefab = hit.AddComponent<UIHomebaseHitIndicator>();

        // AdvanceManager's star requirements per encounter (encounter 0 asks for none here).
        Template("AdvanceManager").GetComponent<AdvanceManager>().encounterStarRequirementList.Add(new List<StarRequirement>());

        // AdvanceManager's encounter list (encounter 0: the tutorial's battle manager prefab) and TeamManager's team
        // presets (the first team: its skill and cards).
        Template("AdvanceManager").GetComponent<AdvanceManager>().encounterAdvanceSceneManagerPathDict[0] = new List<string> { Tutorial.Manager };
        Template("TeamManager").GetComponent<TeamManager>().TeamPresetDict[ETeamId.warMaster] =
            new TeamManager.FTeamPreset { teamId = ETeamId.warMaster, skill = ESkillId.ps_plsThunder, cards = FirstTeamCards.ToList(),
                img = (Sprite)Engine.Placeholder(typeof(Sprite), "team_" + ETeamId.warMaster) };

        // Each area's part of the managers' prefabs.
        BattleLevel.Managers(Template);
        BattleCards.Managers(Template);
        BattleFx.Managers(Template);
        Teams.Managers(Template);
        BattleHud.Managers(Template);
        CampPanels.Managers(Template);
        CampEvents.Managers(Template);
        SdkViews.Managers(Template);
        Tutorial.Managers(Template);
        // What opens each encounter the areas hold: the first is open, each next once the one before is cleared (no stars asked).
        var advance = Template("AdvanceManager").GetComponent<AdvanceManager>();
        while (advance.encounterUnlockRequireList.Count < advance.encounterAdvanceSceneManagerPathDict.Count)
            advance.encounterUnlockRequireList.Add(new AdvanceManager.EncounterUnlockRequirement());

        return templates;
    }

    private static GameObject ChildOf(GameObject parent, string name, params string[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (var c in components) Add(go, c);
        return go;
    }

    /// <summary>What the chain has reached, for the progress print.</summary>
    public static string Milestone()
    {
        var gm = GameManager.Instance;
        if (BattleReady()) return "battle ready (battle manager registered, loading ended, cards dealt)";
        if (CampReady()) return "camp ready (SceneManagerCamp registered, land initialised, loading ended)";
        if (gm && gm.SceneManager_CMP) return "camp registered in GameManager";
        if (gm) return "persistent managers created (GameManager up)";
        if (SceneManagerTitle.isLoadComplete) return "title done (logo faded), entrance running";
        if (SceneManagerTitle.isSdkInit) return "title: SDK initialised";
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        return string.IsNullOrEmpty(scene) ? "boot" : $"scene {scene}";
    }

    /// <summary>The camp is up: its scene manager registered, its land initialised and the transition over.</summary>
    public static bool CampReady()
    {
        var gm = GameManager.Instance;
        return gm && gm.SceneManager_CMP is SceneManagerCamp && LandManager.Instance && LandManager.Instance.initCompleted
               && !gm.loading;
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
        SdkViews.Title();
    }

    /// <summary>Entrance: SceneManagerEntrance with its UI and transit panel, PersistenceObjectManager.</summary>
    private static void BuildEntrance()
    {
        var canvas = new GameObject("EntranceCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        GameObject Ui(string name, params Type[] types)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
            go.transform.SetParent(canvas.transform, false);
            return go;
        }

        var loginCanvas = new GameObject("LoginCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        var sdkLogin = new GameObject("SdkLogin", typeof(RectTransform), typeof(Button));
        sdkLogin.transform.SetParent(loginCanvas.transform, false);
        var guestLogin = new GameObject("GuestLogin", typeof(RectTransform), typeof(Button));
        guestLogin.transform.SetParent(loginCanvas.transform, false);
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
            ("noticePanel", SdkViews.NoticePanel(notice)),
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

        // The entrance camera (GameManager reads the brain's UI camera child on every scene load).
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        Add(camera, "Cinemachine.CinemachineBrain");
        new GameObject("UICamera", typeof(Camera)).transform.SetParent(camera.transform, false);

        // The home base the story video's end sets up for the first encounter (MissionManager.SetupHomeBase saves its
        // hearts and level): disabled, as no level runs on the entrance.
        var homeBase = new GameObject("HomeBase").AddComponent<HomeBaseController>();
        homeBase.enabled = false;

        // The object pool the entrance's screen tips are spawned from (GameManager.Spawn), as the camp's.
        Add(new GameObject("Pool"), "PathologicalGames.SpawnPool", ("poolName", "Pool"));

        var persistence = new GameObject("PersistenceObjectManager");
        Add(persistence, "PersistenceObjectManager", ("persistenceObjs", PersistentTemplates()));
        SdkViews.Entrance(canvas);
    }

    /// <summary>
    /// Camp: main camera with CinemachineBrain and UI camera child, LandManager with its named children,
    /// grid and path graph, UI canvases, PlayerController, BuildManager and SceneManagerCamp with its transit panel.
    /// </summary>
    private static void BuildCamp()
    {
        Add(BuildLevelCommon(), "WindowCanvasRegister");
        var manager = new GameObject("SceneManagerCamp");
        var transit = new GameObject("UITransitPanel", typeof(RectTransform));
        transit.transform.SetParent(manager.transform, false);
        Add(transit, "UITransitPanel");
        Add(manager, "SceneManagerCamp");
        var window = GameObject.Find("UIWindowCanvas");
        BattleLevel.Camp(window);
        BattleCards.Camp(window);
        BattleFx.Camp(window);
        BattleHud.Camp(window);
        CampPanels.Camp(window);
        CampEvents.Camp(window);
        SdkViews.Camp(window);
    }

    /// <summary>
    /// Acts as the player in the camp: taps the mission hub, then on its mission panel the first plain battle (encounter
    /// 1, open for the device's returning player; encounter 0 is the tutorial) and the first team, then confirm.
    /// </summary>
    public static void ChooseFirstMission() => CampPanels.ChooseMission(1, ETeamId.warMaster);

    /// <summary>The battle is up: its scene manager registered in GameManager, the transition over, cards dealt.</summary>
    public static bool BattleReady()
    {
        var gm = GameManager.Instance;
        return gm && gm.SceneManager_TD && !gm.loading && BuildManager.Instance && BuildManager.Instance.InHandCards.Count > 0;
    }

    /// <summary>What the camp and a battle scene both hold.</summary>
    private static GameObject BuildLevelCommon()
    {
        // The object pool GameManager spawns through: a scene object, so what a level spawned goes with its scene.
        Add(new GameObject("Pool"), "PathologicalGames.SpawnPool", ("poolName", "Pool"));
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        Add(camera, "Cinemachine.CinemachineBrain");
        new GameObject("UICamera", typeof(Camera)).transform.SetParent(camera.transform, false);

        var land = new GameObject("LandManager", typeof(Grid));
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
        bg.AddComponent<SpriteRenderer>().sharedMaterial = new Material((Shader)null); // the sea backdrop material
        Child(land, "Buildings");
        Child(land, "NPCs");
        Add(land, "LandManager");

        Add(new GameObject("TerrainGridSystem"), "TGS.TerrainGridSystem");
        Add(new GameObject("AstarPath"), "AstarPath");

        // The player and the build manager wake before the canvases' widgets, which hook into them as they wake.
        Add(new GameObject("PlayerController"), "PlayerController", ("detailLayerByZoom", new List<float>()));
        Add(new GameObject("BuildManager"), "BuildManager");

        // The scene's canvases register themselves with the persistent UIManager.
        var window = new GameObject("UIWindowCanvas", typeof(RectTransform), typeof(Canvas));
        var world = new GameObject("UIWorldCanvas_UI", typeof(RectTransform), typeof(Canvas));
        Add(world, "WorldCanvasRegister");
        // The home base (the mission panel resets it when a mission is confirmed) and the wave manager it listens to.
        Add(new GameObject("WaveManager"), "WaveManager");
        // Its children: the skeleton and the ground sprite; its levels (a broken first level that repairs to the first).
        var homeBase = new GameObject("HomeBase", typeof(BoxCollider2D), typeof(HPComponent));
        homeBase.GetComponent<HPComponent>().MaxHP = 100; // its body, which enemies make for; leaks cost its hearts
        new GameObject("skeleton").transform.SetParent(homeBase.transform, false);
        new GameObject("ground", typeof(SpriteRenderer)).transform.SetParent(homeBase.transform, false);
        HomeBaseController.HomeBaseLevelSetting Level(HomeBaseController.HomeBaseLevel repair, HomeBaseController.HomeBaseLevel downgrade) =>
            new() { ColSize = new Vector2(3, 3), GameObejctLayer = BattleLevel.HomeBaseLayer, LvUpgradeTo = HomeBaseController.HomeBaseLevel.none, LvRepairTo = repair, LvDowngradeTo = downgrade };
        Add(homeBase, "HomeBaseController", ("LvSettingDict", new Dictionary<HomeBaseController.HomeBaseLevel, HomeBaseController.HomeBaseLevelSetting>
        {
            [HomeBaseController.HomeBaseLevel.lv1_break] = Level(HomeBaseController.HomeBaseLevel.lv1, HomeBaseController.HomeBaseLevel.none),
            [HomeBaseController.HomeBaseLevel.lv1] = Level(HomeBaseController.HomeBaseLevel.none, HomeBaseController.HomeBaseLevel.none),
        }));
        return window;
    }

    /// <summary>The encounter-0 battle manager prefab AdvanceManager loads by path: its scene, levels and presets.</summary>
    private static GameObject BattleManagerTemplate()
    {
        var prefab = Engine.Prefab("SceneManagerTowerDefense");
        BattleManagerOn(prefab);
        return prefab;
    }

    private static Component BattleManagerOn(GameObject go) => BattleLevel.BattleManagerOn(go);

    /// <summary>
    /// Battle: the camp set (camera, land, grid, path graph, canvases, player, build manager) with the
    /// wave manager, home base, land generator and the battle's scene manager with its transit panel.
    /// </summary>
    private static void BuildBattle()
    {
        var window = BuildLevelCommon();
        GameObject Ui(GameObject parent, string name, params Type[] types)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        var graphs = GameObject.Find("AstarPath").GetComponent<AstarPath>().data;
        graphs.AddGraph(typeof(Pathfinding.GridGraph));
        graphs.AddGraph(typeof(Pathfinding.GridGraph)); // graph 1 (AIActionGoRally's ConstrainableGraphMask): what the walls don't block

        BattleHud.Hud(window);

        // The wave buttons' world canvas: the next-wave panels for the home base and for the spawners.
        var waves = new GameObject("WaveBtnCanvas", typeof(RectTransform), typeof(Canvas));
        Add(Ui(waves, "UINextWavePanel"), "UINextWavePanel", ("bActive", true)); // shown in battle
        Add(Ui(waves, "UINextWaveSpawnerPanel"), "UINextWavePanel", ("bActive", true));
        Add(waves, "WaveBtnCanvasController");

        BattleManagerOn(new GameObject("SceneManagerTowerDefense"));
        BattleLevel.Battle(window);
        BattleCards.Battle(window);
        BattleFx.Battle(window);
        BattleHud.Battle(window);
        CampPanels.Battle(window);
        CampEvents.Battle(window);
        SdkViews.Battle(window);
    }

    /// <summary>
    /// Acts as the player on the Entrance: agrees to the privacy terms and presses "sign in as a guest" once the login option
    /// shows, then Start once it shows.
    /// </summary>
    public static void PlayEntrance()
    {
        if (!_signInPressed && GameObject.Find("GuestLogin") is { activeInHierarchy: true })
        {
            // Ticks "I have read and agree" when the consent line shows, then signs in.
            var consent = GameObject.Find("ConsentToggle");
            if (consent != null && consent.activeInHierarchy && !consent.GetComponent<Toggle>().isOn)
            {
                Console.WriteLine("host: ticking the privacy consent");
                consent.GetComponent<Toggle>().isOn = true;
            }
            _signInPressed = Press("GuestLogin");
        }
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
