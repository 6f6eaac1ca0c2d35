using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The camp's buildings, HUD buttons and panels, as the camp scene, its prefabs and the managers' prefabs hold them.
/// Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class CampPanels
{
    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register() { }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template)
    {
        // The first story's four encounters: their star requirements (none authored) and the "no team" preset the
        // mission list shows on an encounter never cleared.
        var advance = template("AdvanceManager").GetComponent<AdvanceManager>();
        for (var i = 0; i < 4; i++) // the story's other encounters play on the first encounter's battle manager here
        {
            if (!advance.encounterAdvanceSceneManagerPathDict.ContainsKey(i))
                advance.encounterAdvanceSceneManagerPathDict[i] = new List<string> { Scenes.BattleManager };
            if (!advance.encounterAdvanceSceneManagerDict.ContainsKey(i)) // loaded lazily from the paths
                advance.encounterAdvanceSceneManagerDict[i] = new List<SceneManagerTowerDefense>();
        }
        while (advance.encounterStarRequirementList.Count < 4) advance.encounterStarRequirementList.Add(new List<StarRequirement>());
        template("TeamManager").GetComponent<TeamManager>().TeamPresetDict[ETeamId.none] = new TeamManager.FTeamPreset
            { teamId = ETeamId.none, skill = ESkillId.none, cards = new List<EPropId>(), img = Art<Sprite>("team_none") };
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window)
    {
        // Buildings the player taps (layer PlayerInteract, the layer the PlayerController's interact mask holds).
        ((PlayerController)UnityEngine.Object.FindObjectOfType(typeof(PlayerController))).InteractLayer = ELayer.PlayerInteract.AsMask();
        var hub = Building<MissionHub>("MissionHub", new Vector3(4, 2, 0));
        Set(hub, "InteractPanel", MissionPanel(window));
    }

    /// <summary>What the battle scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Battle(GameObject window) { }

    // ------------------------------------------------------------------ buildings

    /// <summary>A camp building: its collider on the interact layer, its title child (GetChild(0).GetChild(0)).</summary>
    private static T Building<T>(string name, Vector3 position) where T : Interactable
    {
        var go = new GameObject(name, typeof(BoxCollider2D)) { layer = (int)ELayer.PlayerInteract };
        go.SetActive(false);
        go.transform.position = position;
        go.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
        Node(Node(go.transform, "title").transform, "name");
        var building = go.AddComponent<T>();
        go.SetActive(true);
        return building;
    }

    /// <summary>Taps the world object as a finger would: touch start and touch up at its screen position.</summary>
    public static void Tap(GameObject target)
    {
        var position = (Vector2)Camera.main.WorldToScreenPoint(target.transform.position);
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchStart, new Gesture { position = position });
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { position = position });
    }

    /// <summary>Presses the button as a tap would when it shows and takes taps; false otherwise.</summary>
    public static bool Press(Button button)
    {
        if (!button || !button.gameObject.activeInHierarchy || !button.interactable) return false;
        button.onClick.Invoke();
        return true;
    }

    /// <summary>
    /// Acts as the player: taps the mission hub, on its mission panel the encounter's card, then the team in the team
    /// select panel, back, and confirm.
    /// </summary>
    public static void ChooseMission(int encounter, ETeamId team)
    {
        Console.WriteLine($"host: choosing encounter {encounter} with team {team}");
        Tap(GameObject.Find("MissionHub"));
        Engine.Step(30);
        var panel = UIMissionPanel.instance;
        var option = panel.advanceOptionsList.GetComponentsInChildren<AdvanceOption>()
            .First(o => o.nameMaskNameTxt.text == new I2Term($"Advance/Encounter{encounter}/Name").GetTranslationFormat(encounter));
        var pressed = Press(option.GetComponent<Button>());
        Engine.Step(30);
        pressed &= Press(panel.bottomChangeTeamBtn);
        Engine.Step(10);
        pressed &= Press(panel.teamList.GetComponentsInChildren<MissionTeamContainer>().First(c => c.teamId == team).actualContent);
        Engine.Step(10);
        pressed &= Press(panel.bottomSelectedBtn);
        Engine.Step(30);
        pressed &= Press(panel.confirmBtn);
        Console.WriteLine($"host: {(pressed ? "pressed" : "could not press")} the mission, the team and confirm; curve animating {panel.advanceOptionsListCurveLayout.animating}");
    }

    // ------------------------------------------------------------------ mission panel

    /// <summary>
    /// The camp's mission panel (UIMissionPanel on the window canvas, opened by the mission hub): its main panel with
    /// the story and mission lists and the chosen teams, its team select panel and its resume panel; list items are
    /// the first child of each list (the template the panel clones).
    /// </summary>
    private static UIMissionPanel MissionPanel(GameObject window)
    {
        var root = Node(window.transform, "UIMissionPanel");
        root.SetActive(false);
        var t = root.transform;
        var switches = Node(t, "switchPanel", typeof(Canvas)).transform;
        Button Btn(Transform parent, string name, int children = 0)
        {
            var b = Node(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();
            b.image = b.GetComponent<Image>();
            for (var i = 0; i < children; i++) Node(b.transform, "child" + i, typeof(Image));
            return b;
        }

        Node(Btn(switches, "advanceSwitchBtn").transform, "Text", typeof(Text));
        var story = Node(t, "storyList", typeof(CurveLayout));
        Node(story.transform, "storyItem", typeof(Text));
        var options = Node(t, "advanceOptionsList", typeof(CurveLayout));
        AdvanceOptionItem(options.transform);
        var teams = Node(Node(t, "bottom").transform, "mainPanelTeamList");
        TeamItem(teams.transform);
        var teamList = Node(t, "teamList");
        TeamItem(teamList.transform);
        var skins = Node(t, "skinList", typeof(CurveLayout));
        Fill(Node(skins.transform, "skinItem", typeof(TeamPortrait)).GetComponent<TeamPortrait>());
        var cards = Node(t, "scrollCardPanel");
        for (var i = 0; i < 4; i++) CardButton(cards.transform, "card" + i);
        var skill = Node(Node(cards.transform, "skill").transform, "skillBtn", typeof(Image), typeof(Outline));
        Fill((SkillPrepBtn)Selectable(skill, typeof(SkillPrepBtn)));
        var random = Node(t, "RandomCardPanel");
        CardButton(random.transform, "randomCard");

        var panel = Fill((UIMissionPanel)root.AddComponent(typeof(UIMissionPanel)),
            ("advanceSwitchBtn", switches.Find("advanceSwitchBtn").GetComponent<Button>()),
            ("switchPanelEnocunterSwitchBtn", Btn(switches, "encounterSwitchBtn", 1)),
            ("switchPanelInfinitySwitchBtn", Btn(switches, "infinitySwitchBtn", 1)),
            ("switchPanelSimulateTrainingSwitchBtn", Btn(switches, "simulateTrainingSwitchBtn", 1)),
            ("skinLftBtn", Btn(t, "skinLftBtn", 1)), ("skinRtBtn", Btn(t, "skinRtBtn", 1)),
            ("selectPanelDetail", Btn(t, "selectPanelDetail").transform),
            ("storyListCurveLayout", story.GetComponent<CurveLayout>()),
            ("advanceOptionsList", options.transform), ("advanceOptionsListCurveLayout", options.GetComponent<CurveLayout>()),
            ("mainPanelTeamList", teams.transform), ("teamList", teamList.transform),
            ("skinListCurveLayout", skins.GetComponent<CurveLayout>()), ("scrollCardPanel", cards.transform),
            ("RandomCardPanel", random), ("bWindowUI", true), ("bIndie", true), ("listenEscapeBtnEvent", true),
            ("_sprites", Enum.GetValues(typeof(EMissionType)).Cast<EMissionType>().ToDictionary(m => m,
                m => new Dictionary<EStage, Sprite> { [EStage.none] = Art<Sprite>("mission_" + m) })),
            ("_defaultSpritePaths", Enum.GetValues(typeof(EMissionType)).Cast<EMissionType>()
                .ToDictionary(m => m, m => new Dictionary<EStage, string>())));
        foreach (var top in new[] { panel.topUIPanelTop0, panel.topUIPanelTop1 }) top.targetPanel = t;
        panel.confirmBtn.onClick.AddListener(panel.ConfirmTeam);
        root.SetActive(true); // shown in the scene; its Start hides it
        return panel;
    }

    /// <summary>A mission card: its mask face (stars, unlock line) and its record face (star lines, records).</summary>
    private static void AdvanceOptionItem(Transform list)
    {
        var item = Node(list, "AdvanceOption", typeof(Image));
        var option = (AdvanceOption)Selectable(item, typeof(Button)).gameObject.AddComponent(typeof(AdvanceOption));
        Fill(option);
        for (var i = 0; i < 3; i++)
        {
            Node(Node(option.maskStarPanel, "star" + i).transform, "on");
            var line = Node(option.detailStarPanel, "star" + i).transform;
            Node(line, "on");
            Node(line, "info", typeof(Text));
        }
        var unlock = Node(option.maskUnlockRequire, "require").transform;
        Node(unlock, "text", typeof(Text));
        Node(option.maskUnlockRequire, "lock");
        var record = Node(option.recordPanelRecords, "record").transform;
        Node(Node(record, "teams").transform, "team", typeof(Image));
        Node(Node(record, "top").transform, "score", typeof(Text));
        Node(Node(record, "time").transform, "text", typeof(Text));
    }

    /// <summary>A team slot: its team button (ItemBtn with its image and name) and the foreground marks.</summary>
    private static void TeamItem(Transform list)
    {
        var item = Node(list, "MissionTeamContainer");
        var button = Node(item.transform, "actualContent", typeof(Image));
        Node(button.transform, "btnImg", typeof(Image));
        Node(button.transform, "name", typeof(Text));
        var itemBtn = (ItemBtn)Selectable(button, typeof(ItemBtn));
        itemBtn.btnImage = button.transform.Find("btnImg").GetComponent<Image>();
        Node(item.transform, "redDot");
        Fill(item.AddComponent<MissionTeamContainer>(), ("actualContent", itemBtn));
    }

    /// <summary>A card button of the team detail (BuildPrepBtn with its outline).</summary>
    private static void CardButton(Transform parent, string name)
    {
        var card = Node(parent, name, typeof(Image), typeof(Outline));
        Fill((BuildPrepBtn)Selectable(card, typeof(BuildPrepBtn)));
    }

    // ------------------------------------------------------------------ building blocks

    private static readonly Assembly GameCode = typeof(GameManager).Assembly;

    /// <summary>A UI node under parent with the given components.</summary>
    private static GameObject Node(Transform parent, string name, params Type[] types)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Adds the selectable type (a button kind) on go with its image as target graphic.</summary>
    private static Selectable Selectable(GameObject go, Type type)
    {
        var image = go.GetComponent<Image>() ?? go.AddComponent<Image>();
        var selectable = (Selectable)go.AddComponent(type);
        selectable.image = image;
        return selectable;
    }

    private static T Art<T>(string name) where T : UnityEngine.Object => (T)Engine.Placeholder(typeof(T), name);

    private static void Set(object target, string field, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (info == null) continue;
            info.SetValue(target, value);
            return;
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>
    /// The component as its prefab holds it: the given fields set, then every other inspector field the prefab would
    /// fill: a UI reference gets a child node of its own (a game widget filled the same way, to a depth), art a blank
    /// placeholder, a serialised class, list, array or dictionary an empty one.
    /// </summary>
    private static T Fill<T>(T component, params (string field, object value)[] fields) where T : Component => Fill(component, 4, fields);

    private static T Fill<T>(T component, int depth, params (string field, object value)[] fields) where T : Component
    {
        foreach (var (field, value) in fields) Set(component, field, value);
        for (var type = component.GetType(); type != null && type.Assembly == GameCode; type = type.BaseType)
            foreach (var info in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (!info.IsPublic && !info.IsDefined(typeof(SerializeField)) || info.IsNotSerialized || info.IsInitOnly && !info.FieldType.IsClass
                    || info.IsDefined(typeof(HideInInspector))) continue;
                var current = info.GetValue(component);
                if (current is UnityEngine.Object o ? o : current != null) continue;
                var value = Value(component.transform, info.Name, info.FieldType, depth);
                if (value != null) info.SetValue(component, value);
            }
        return component;
    }

    private static object Value(Transform parent, string name, Type type, int depth)
    {
        if (type == typeof(GameObject)) return Node(parent, name);
        if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Material) || type == typeof(AudioClip))
            return Engine.Placeholder(type, name);
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (type.IsAbstract || type.IsInterface || depth <= 0 || type.Name.EndsWith("Manager") || type.Name.EndsWith("Controller")) return null;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Node(parent, name, typeof(Image)).transform;
            var go = Node(parent, name);
            if (type == typeof(ObjectItem)) Selectable(go, typeof(Button)); // an item shows its detail on a tap
            var component = typeof(Selectable).IsAssignableFrom(type) ? Selectable(go, type) : go.AddComponent(type);
            if (type.Assembly == GameCode) Fill(component, depth - 1);
            return component;
        }
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type == typeof(string) || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return null;
        if (type.IsClass && (type.Assembly == GameCode || typeof(IEnumerable).IsAssignableFrom(type)) && type.GetConstructor(Type.EmptyTypes) != null)
            return Activator.CreateInstance(type);
        return null;
    }
}
