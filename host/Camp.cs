using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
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
    public static void Register()
    {
        // The challenge panel (the data panel's challenge button after an encounter's last level): start or continue,
        // give up with its tip, back to camp, the next level, hide and show, and the waves' rewards (a row template).
        var challenge = Engine.Prefab("UIChallengePanel");
        challenge.AddComponent<RectTransform>();
        var rewards = Node(challenge.transform, "rewardList");
        Fill(Node(rewards.transform, "reward").AddComponent<UIChallengeReward>());
        var (start, go) = (Node(challenge.transform, "startBtns").transform, Node(challenge.transform, "continueBtns").transform);
        var giveUp = Btn(go, "giveUpBtn");
        Fill(challenge.AddComponent<UIChallengePanel>(), ("rewardList", rewards.transform), ("startBtns", start), ("continueBtns", go),
            ("backCampBtn", Btn(start, "backCampBtn")), ("newLevelBtn", Btn(start, "newLevelBtn")), ("giveUpBtn", giveUp),
            ("giveUpTip", Node(giveUp.transform, "giveUpTip", typeof(Text)).transform));
        Engine.RegisterAsset(UIChallengePanel.path, challenge);
    }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template)
    {
        // The prologue's four encounters and the first chapter's seven (4–10): their star requirements (none authored)
        // and the "no team" preset the mission list shows on an encounter never cleared.
        var advance = template("AdvanceManager").GetComponent<AdvanceManager>();
        // Encounter 1's battle manager: the first encounter's level, and its challenge (the extra mission once the last
        // level is won: the level's waves again; the server's challenge waves begin at encounter 1, the prologue has none).
        var challenge = Engine.Prefab("SceneManagerTowerDefense");
        ((SceneManagerTowerDefense)BattleLevel.BattleManagerOn(challenge)).extraWaveEnemyPreset = BattleLevel.Preset;
        Engine.RegisterAsset(ChallengeManager, challenge);
        advance.encounterAdvanceSceneManagerPathDict[1] = new List<string> { ChallengeManager };
        const int encounters = 51; // the stories' encounters (MissionStoryManager: the prologue to chapter five)
        for (var i = 0; i < encounters; i++) // the stories' other encounters play on the first encounter's battle manager here
        {
            if (!advance.encounterAdvanceSceneManagerPathDict.ContainsKey(i))
                advance.encounterAdvanceSceneManagerPathDict[i] = new List<string> { Scenes.BattleManager };
            if (!advance.encounterAdvanceSceneManagerDict.ContainsKey(i)) // loaded lazily from the paths
                advance.encounterAdvanceSceneManagerDict[i] = new List<SceneManagerTowerDefense>();
        }
        while (advance.encounterStarRequirementList.Count < encounters) advance.encounterStarRequirementList.Add(new List<StarRequirement>());
        while (advance.encounterClearRewardList.Count < encounters) advance.encounterClearRewardList.Add(advance.encounterClearRewardList[0]); // as the first's
        while (advance.encounterAllStarRewardList.Count < encounters) advance.encounterAllStarRewardList.Add(advance.encounterAllStarRewardList[0]);
        Tasks((s_Tasks = template("TaskManager")).GetComponent<TaskManager>());
        // DecorationManager's camp scenes: the default camp, open from the start (the only camp scene EScene names).
        template("DecorationManager").GetComponent<DecorationManager>().CampSceneList.Add(new DecorationManager.FCampScene
            { scene = EScene.camp_default, bUnlocked = true, img = Art<Sprite>("camp_default") });
        // The research house's player upgrade: the home base's hearts, three levels at the server's research prices, held
        // once encounter 3 is cleared (the server's advance reward).
        template("CraftManager").GetComponent<CraftManager>().PlayerUpgradeDataDict[EPlayerUpgrade.homebaseHeart] = new PlayerUpgradeData
        {
            id = EPlayerUpgrade.homebaseHeart, unlockAdvance = 3,
            upgradeInfoEachLv = new[] { 100, 200, 300 }.Select(price => new UpgradeInfo { price = price }).ToList(),
        };
        // The indicator over a building with something to claim (its hint image first).
        var indicator = Engine.Prefab("UIInteractiveIndicator");
        indicator.AddComponent<RectTransform>();
        Node(indicator.transform, "hint", typeof(Image));
        template("UIManager").GetComponent<UIManager>().UIInteractiveIndicatorPrefab = indicator.AddComponent<UIInteractiveIndicator>();
        // InteractEventManager's prologue event (its prefab: host/CampEvents.cs): on entering the camp of a player past the
        // prologue it posts ProloguePassed, which shows the HUD's check-in and backpack buttons (UICampWindows).
        var events = ((GameObject)Engine.LoadAsset(CampEvents.EventManager, typeof(GameObject))).GetComponent<InteractEventManager>();
        if (!events.interactEvents.OfType<ProloguePassedEvent>().Any())
            events.interactEvents.Add(new ProloguePassedEvent
            {
                id = "prologuePassed", BeginDetectingRequirements = new RequirementNode<InteractEventInfo>[0],
                triggerEventRequirements = new RequirementNode<InteractEventInfo>[] { new RequireAdvanceProloguePassed() },
            });
        // PropManager's prefabs of the items the market, the backpack and the rewards show (each its icon), by path.
        var props = template("GameManager").GetComponent<PropManager>();
        foreach (var id in Enum.GetValues(typeof(EPropId)).Cast<EPropId>().Where(i => i.ToString().StartsWith("misc_") && !props.idPropDict.ContainsKey(i)))
        {
            var prop = Engine.Prefab(id.ToString()).AddComponent<Prop>();
            (prop.id, prop.Image) = (id, Art<Sprite>(id.ToString()));
            props.idPropPathDict[id] = $"Assets/Prefabs/Props/Misc/{id}.prefab";
            Engine.RegisterAsset(props.idPropPathDict[id], prop.gameObject);
        }
        // The teams' skins (the editor's TeamManager.SetupTeamPresetSkin bakes them into the prefab: one per ETeamSkin of the team).
        foreach (var preset in template("TeamManager").GetComponent<TeamManager>().TeamPresetDict.Values)
            preset.skinList = Enum.GetValues(typeof(ETeamSkin)).Cast<ETeamSkin>().Where(k => k.ToTeamId() == preset.teamId)
                .Select(k => new TeamManager.FSkinInfo { name = k.ToSkinString(), skin = k, img = Art<Sprite>(k.ToString()) }).ToList();
        // The "no team" preset: the shared cards (as the editor's TeamManager.SetupTeamPreset bakes them), the train camp's
        // first list; each a plain card prefab (its icon) where no battle prefab stands.
        var teams = template("TeamManager").GetComponent<TeamManager>();
        teams.TeamPresetDict[ETeamId.none] = new TeamManager.FTeamPreset { teamId = ETeamId.none, skill = ESkillId.none, price = 1000, img = Art<Sprite>("team_none"),
            cards = new List<EPropId> { EPropId.pi_landmine_i, EPropId.pi_roadBlock_i, EPropId.pi_roadBlock21_i, EPropId.pi_spike21_i, EPropId.pi_fan12_RT_i,
                EPropId.pi_net21_i, EPropId.po_patchLand, EPropId.po_patchLand_ii, EPropId.bdbf_atkRange_i, EPropId.bdbf_hpRvr_i, EPropId.bdbf_addSv_i,
                EPropId.bdbf_atkDmg_i, EPropId.bdbf_atkSpd_i, EPropId.bddbf_decDmg_i, EPropId.bddbf_decMovSpd_i, EPropId.bddbf_vulnerable_i,
                EPropId.bdbf_burnAndDecDmg_i, EPropId.bdbf_poisonAndDecDmg_i } };
        foreach (var id in teams.TeamPresetDict[ETeamId.none].cards.Where(i => !props.idPropPathDict.ContainsKey(i) && !props.idPropDict.ContainsKey(i)))
            PlainProp(props, id, "Card");
        // The train camp's card levels: each level's price (the server's train prices), its level icon, no encounter
        // requirement on a level.
        teams.lvUpgradeCost = new[] { 1, 2, 3 }.Select(n => new List<FPropNum> { new FPropNum { id = EPropId.misc_scroll_s, num = n } }).ToList();
        teams.lvSprites = Enumerable.Range(0, teams.lvUpgradeCost.Count + 1).Select(l => Art<Sprite>("card_lv" + l)).ToList();
        // The enchants training unlocks (BuffManager's CardBuffDatas, by the card's level): the war master's warrior
        // barracks attacks faster from level 2 and reaches farther from level 3 (the train camp's detail pages them).
        var cardBuffs = (CardBuffDatas)Engine.LoadAsset("Assets/Prefabs/Res/ScriptableObject/CardData/CardBuffDatas.asset", typeof(CardBuffDatas));
        cardBuffs.cardBuffDataDict[EPropId.pi_assemblyWarrior_i] = new[] { (2, EBuffId.bdgbf_atkSpd, 0.2f), (3, EBuffId.bdgbf_atkRange, 1f) }
            .Select(e => new CardBuffDatas.FCardBuffData { unlockLv = e.Item1, weight = 1, ugWeight = 1, maxStack = -1,
                buffOvrdInfo = new FBuffOvrdInfo { id = e.Item2, ovrdVal = e.Item3 }, ugBuffOvrdInfo = new FBuffOvrdInfo { id = e.Item2, ovrdVal = e.Item3 * 2 } }).ToList();
        var requirements = typeof(TeamManager).GetField("ugRqrAdvData", BindingFlags.NonPublic | BindingFlags.Instance);
        requirements.SetValue(teams, Activator.CreateInstance(requirements.FieldType));
        Encyclopedia(template, props);
    }

    /// <summary>Encounter 1's battle manager prefab (the one with a challenge).</summary>
    public const string ChallengeManager = "Assets/Prefabs/SceneManager/Encounter/sea_td_1.prefab";

    /// <summary>
    /// TaskManager's tasks: the first chapter's main tasks (set out with the war master once, then twice; the first unlocked), the main
    /// progress point after one task, and the daily task kinds, the same in each phase (clear encounters, hunt treasure,
    /// enchant), each with its diamond reward from the server's task rows.
    /// </summary>
    private static void Tasks(TaskManager tasks)
    {
        TaskManager.Task Main(int index, int times, EMainTask id) => new TaskManager.Task
        {
            ID = new Vector2Int(1, index), bUnlocked = index == 1,
            targets = new TaskTarget[] { new BeginMissionWithtCertainTeamTargeTimes { targetTeam = ETeamId.warMaster, targetValue = times } },
            rewards = new PermanentReward[] { new ItemReward { serverId = id, rewards = { [EPropId.misc_diamond] = 10 } } },
        };
        tasks.allTasks = new[] { new[] { Main(1, 1, EMainTask.ID_1_1), Main(2, 2, EMainTask.ID_1_2) } };
        tasks.mainTaskProgress = new[]
        {
            new TaskManager.Task
            {
                ID = new Vector2Int(0, 0), bUnlocked = true, targets = new TaskTarget[] { new AchievedMainTaskTimes { targetValue = 1 } },
                rewards = new PermanentReward[] { new ItemReward { serverId = EMainTaskProgress.ID_0, rewards = { [EPropId.misc_diamond] = 20 } } },
            },
        };
        TaskManager.DailyTask Daily(EDailyTaskId id, EDailyTask reward, TaskTarget target) => new TaskManager.DailyTask
            { dailyTaskId = id, phase = new[] { 1, 2, 3, 4 }, targets = new[] { target }, itemReward = new ItemReward { serverId = reward, rewards = { [EPropId.misc_diamond] = 5 } } };
        tasks.dailyTasksInfo = new Dictionary<EDailyTaskId, List<TaskManager.DailyTask>>
        {
            [EDailyTaskId.expedition] = new() { Daily(EDailyTaskId.expedition, EDailyTask.expedition_0, new ClearAllLevelTargetTimes { targetValue = 1 }) },
            [EDailyTaskId.treasureHunter] = new() { Daily(EDailyTaskId.treasureHunter, EDailyTask.treasureHunter_0, new GetTreasureTargetTimes { targetValue = 1 }) },
            [EDailyTaskId.enchantTeam] = new() { Daily(EDailyTaskId.enchantTeam, EDailyTask.enchantTeam_0, new EnchantCardTargetTimes { targetValue = 1 }) },
            [EDailyTaskId.upgradeSkill] = new() { Daily(EDailyTaskId.upgradeSkill, EDailyTask.upgradeSkill_0, new UpgradeSkillTargetTimes { targetValue = 1 }) },
        };
        tasks.phaseOfEncounterAdv = new List<int> { 5, 10 };
        tasks.rewardImgs = new List<Sprite> { Art<Sprite>("task_reward") };
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window)
    {
        // Buildings the player taps (layer PlayerInteract, the layer the PlayerController's interact mask holds).
        ((PlayerController)UnityEngine.Object.FindObjectOfType(typeof(PlayerController))).InteractLayer = ELayer.PlayerInteract.AsMask();
        Hud(window);
        UnityEngine.Object.Instantiate(s_Tasks); // the TaskManager prefab's instance (see Battle)
        // The bird food count the research and train camp prices refresh, on the window canvas's register.
        var food = Node(window.transform, "UIBirdfoodPanel");
        Node(food.transform, "count", typeof(Text));
        Set(window.GetComponent<WindowCanvasRegister>(), "UIBirdfoodPanel", food.AddComponent<UIBirdfoodPanel>());
        Building<MissionHub>("MissionHub", new Vector3(4, 2, 0), ("InteractPanel", MissionPanel(window)));
        var postman = Engine.Prefab("postman"); // the postman's animation the mail building's title shows
        postman.AddComponent<MeshRenderer>();
        postman.AddComponent<Spine.Unity.SkeletonAnimation>();
        var mail = Building<CampMail>("CampMail", new Vector3(0, -3, 0), ("InteractPanel", MailPanel(window)), ("ovrdIndicator", postman),
            ("newMail", Value(null, "newMail", typeof(Framework.Resource.Reference<Sprite>), 0)));
        Set(mail, "title", mail.GetComponentInChildren<NpcTitle>(true));
        Building<ResearchHouse>("ResearchHouse", new Vector3(-4, -3, 0), ("InteractPanel", ResearchPanel(window)));
        Building<TaskCenter>("TaskCenter", new Vector3(-4, 2, 0), ("InteractPanel", TaskPanel(window)),
            ("indicatorSprites", new List<Sprite> { Art<Sprite>("task_idle"), Art<Sprite>("task_claim") }));
        Building<Market>("Market", new Vector3(4, -3, 0), ("InteractPanel", MarketPanel(window)));
        Building<Interactable>("Decoration", new Vector3(0, 3, 0), ("InteractPanel", DecorationPanel(window)));
        Building<TrainCamp>("TrainCamp", new Vector3(-6, 0, 0), ("InteractPanel", TrainCampPanel(window)));
        Building<Library>("Library", new Vector3(6, 0, 0), ("InteractPanel", EncyclopediaPanel(window)));
    }

    /// <summary>The check-in panel's prefab (a UIView the daily reward button instantiates).</summary>
    public const string DailyRewardPanel = "Assets/Prefabs/UI/DailyReward/UIDailyRewardPanel.prefab";

    /// <summary>
    /// The camp's HUD windows (UICampWindows): the daily reward (check-in) and backpack buttons, each a UIInteractable
    /// toggling its view on a tap; the windows show them once the prologue is passed.
    /// </summary>
    private static void Hud(GameObject window)
    {
        var hud = Node(window.transform, "UICampWindows");
        hud.SetActive(false);
        Framework.UIKit.UIInteractable Button<T>(string name, string view) where T : Framework.UIKit.UIInteractable
        {
            var go = Node(hud.transform, name, typeof(Image));
            var button = (Button)Selectable(go, typeof(Button));
            var interactable = go.AddComponent<T>();
            interactable.viewRef = new Framework.Resource.ComponentRef<Framework.UIKit.UIView> { path = new Framework.Resource.ReferencePath { path = view } };
            interactable.viewParent = window.transform;
            button.onClick.AddListener(interactable.ToggleActive);
            return interactable;
        }
        Fill(hud.AddComponent<UICampWindows>(), ("dailyReward", Button<UI.UIDailyRewardInteractable>("UIDailyRewardBtn", DailyRewardPanel)),
            ("backpack", Button<Framework.UIKit.UIInteractable>("UIBackpackBtn", BackpackPanel)));
        hud.SetActive(true);

        // The check-in panel: seven day cells (the first a template) in two rows, its count-down and back button.
        var panel = Engine.Prefab("UIDailyRewardPanel");
        panel.AddComponent<RectTransform>();
        var day = Node(panel.transform, "day");
        var item = Node(day.transform, "objectItem");
        var reward = Fill(day.AddComponent<DailyReward>(), ("bgBtn", Selectable(Node(day.transform, "bg", typeof(Image)), typeof(Button))),
            ("objectItem", Fill((ObjectItem)Selectable(item, typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)))),
            ("claimed", Node(Node(day.transform, "claimedMark").transform, "claimed", typeof(Image)).GetComponent<RectTransform>())); // shown with its group
        Fill(panel.AddComponent<UIDailyRewardPanel>(), ("listRewardDailyReward", reward), ("_rectTransform", panel.GetComponent<RectTransform>()),
            ("textEnCountDownTimeCountDownText", Node(panel.transform, "countDown", typeof(Text)).AddComponent<CountDownText>()));
        day.SetActive(false); // the template the day cards are cloned from
        Engine.RegisterAsset(DailyRewardPanel, panel);
        Backpack();
    }

    /// <summary>
    /// The backpack panel's prefab (a UIView the backpack button instantiates): its tab buttons (a template), the store
    /// page with its item grid (a table view of item cells) and the selected item's details, the skin page (teams with
    /// their skins' portraits, the chosen skin's cards and the confirm button).
    /// </summary>
    private static void Backpack()
    {
        var root = Engine.Prefab("UIBackpackPanel");
        root.AddComponent<RectTransform>();
        var t = root.transform;
        var menu = Node(t, "menuBg", typeof(Image));
        var tab = Node(menu.transform, "tag", typeof(Image));
        Fill(tab.AddComponent<BackpackTag>(), ("bgBtn", Selectable(tab, typeof(Button))));
        Node(tab.transform, "redDot").AddComponent<RedNoteBehaviour>();
        var store = Node(t, "storePage");
        var grid = Table<UIKit.UITableView>(store.transform, "grid");
        var cell = Engine.Prefab("BackpackItem");
        cell.AddComponent<RectTransform>().sizeDelta = new Vector2(80, 80);
        Fill(cell.AddComponent<BackpackItem>(), ("objectItem", Fill((ObjectItem)Selectable(Node(cell.transform, "item"), typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)))),
            ("redDotRedNoteBehaviour", Node(cell.transform, "redDot").AddComponent<RedNoteBehaviour>()));

        var show = Node(t, "showPage");
        var teams = Node(show.transform, "teams", typeof(VerticalLayoutGroup));
        var team = Node(teams.transform, "team");
        var skins = Node(team.transform, "skins", typeof(GridLayoutGroup));
        var portrait = Node(skins.transform, "portrait");
        Node(portrait.transform, "used");
        Node(portrait.transform, "redDot").AddComponent<RedNoteBehaviour>();
        Fill(portrait.AddComponent<TeamPortrait>(), ("maskImage", Selectable(Node(portrait.transform, "mask", typeof(Image)), typeof(Button)).image));
        Fill(team.AddComponent<UIBackpackTeamItem>(), ("skinGroup", skins.GetComponent<GridLayoutGroup>()));
        var cards = Node(show.transform, "cards");
        for (var i = 0; i < TeamManager.Instance.TeamPresetDict[ETeamId.warMaster].cards.Count; i++) CardButton(cards.transform, "card" + i); // a team's cards, then its skill
        Fill((SkillPrepBtn)Selectable(Node(Node(cards.transform, "skill").transform, "skillBtn", typeof(Image), typeof(Outline)), typeof(SkillPrepBtn)));
        var confirm = Btn(show.transform, "confirmBtn");
        Node(confirm.transform, "text", typeof(Text));
        var page = Fill(show.AddComponent<UIBackpackShowPage>(), ("verticalLayoutGroup", teams.GetComponent<VerticalLayoutGroup>()),
            ("scrollCardPanel", cards.transform), ("confirmBtn", confirm));
        var back = Btn(t, "backBtn");
        var panel = Fill(root.AddComponent<UIBackpackPanel>(), ("cellPrefab", cell.GetComponent<BackpackItem>()), ("menuBg", menu.GetComponent<Image>()),
            ("pagesStorePage", store.GetComponent<RectTransform>()), ("midGridUITableView", grid), ("pagesShowPage", show.GetComponent<RectTransform>()),
            ("pagesShowPageUIBackpackShowPage", page), ("_rectTransform", root.GetComponent<RectTransform>()), ("_tagIcons", new Framework.Resource.ReferenceDict<UIBackpackPanel.ETag, Sprite>
            {
                paths = Enum.GetValues(typeof(UIBackpackPanel.ETag)).Cast<UIBackpackPanel.ETag>()
                    .ToDictionary(tag => tag, tag => new Framework.Resource.ReferencePath { path = $"Assets/Art/UI/backpack_{tag}.png" }),
            }));
        UnityEditor.Events.UnityEventTools.AddPersistentListener(back.onClick, panel.Close); // its button toggles it closed
        Engine.RegisterAsset(BackpackPanel, root);
    }

    /// <summary>The backpack panel's prefab path (the backpack button's view).</summary>
    public const string BackpackPanel = "Assets/Prefabs/UI/Backpack/UIBackpackPanel.prefab";

    /// <summary>
    /// What the battle scene holds besides the common set (window is its UIWindowCanvas): an instance of the TaskManager
    /// prefab, as the camp holds one (its Awake takes over from the one before; its Start loads the saved tasks): the
    /// day's tasks listen only to a manager started in a battle (TaskManager.DailyTask.OnAssign).
    /// </summary>
    public static void Battle(GameObject window) => UnityEngine.Object.Instantiate(s_Tasks);

    /// <summary>The TaskManager prefab the camp and the battle scene hold an instance of.</summary>
    private static GameObject s_Tasks;

    // ------------------------------------------------------------------ buildings

    /// <summary>
    /// A camp building: its collider on the interact layer, its inspector fields, and its title (the NpcTitle at
    /// GetChild(0).GetChild(0): its name text with the red dot, its spine root).
    /// </summary>
    private static T Building<T>(string name, Vector3 position, params (string field, object value)[] fields) where T : Interactable
    {
        var go = new GameObject(name, typeof(BoxCollider2D)) { layer = (int)ELayer.PlayerInteract };
        go.SetActive(false);
        go.transform.position = position;
        go.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
        var title = Node(Node(go.transform, "ui", typeof(Canvas)).transform, "title");
        Node(Node(title.transform, "name", typeof(Text)).transform, "redDot", typeof(Image), typeof(DG.Tweening.DOTweenAnimation));
        Node(title.transform, "spine");
        title.AddComponent<NpcTitle>();
        var building = go.AddComponent<T>();
        foreach (var (field, value) in fields) Set(building, field, value);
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
        var panel = UIMissionPanel.instance;
        var cards = panel.advanceOptionsListCurveLayout;
        void Settle() // the mission cards come to rest (a newly passed encounter plays its unlock first)
        {
            for (var i = 0; i < 600 && (i < 30 || cards.animating || !cards.interactable); i++) Engine.Step();
        }
        Settle();
        var name = new I2Term($"Advance/Encounter{encounter}/Name").GetTranslationFormat(encounter);
        AdvanceOption Option() => panel.advanceOptionsList.GetComponentsInChildren<AdvanceOption>().FirstOrDefault(o => o.nameMaskNameTxt.text == name);
        bool Pick() // the encounter's card, on an earlier story's page if need be (the story list's left page button)
        {
            while (!Option() && Press(panel.storyBtnLBtn)) Settle();
            var picked = Press(Option().GetComponent<Button>());
            Settle();
            return picked;
        }
        var pressed = Pick();
        pressed &= Press(panel.bottomChangeTeamBtn);
        Engine.Step(10);
        pressed &= Press(panel.teamList.GetComponentsInChildren<MissionTeamContainer>().First(c => c.teamId == team).actualContent);
        Engine.Step(10);
        pressed &= Press(panel.bottomSelectedBtn);
        Settle();
        // back from the teams the panel shows the card its clock says was chosen last: another one, the encounter's tapped again
        if (cards.children[cards.index] != Option()?.transform) pressed &= Pick();
        pressed &= Press(panel.confirmBtn);
        Console.WriteLine($"host: {(pressed ? "pressed" : "could not press")} the mission, the team and confirm; curve animating {cards.animating}");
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
        Button Switch(string name, string term) // a mode's switch: its highlight (first child), its label
        {
            var b = Btn(switches, name, 1);
            Node(b.transform, "Text", typeof(Text)).AddComponent<I2.Loc.Localize>().Term = term;
            return b;
        }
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
        for (var i = 0; i < TeamManager.Instance.TeamPresetDict[ETeamId.warMaster].cards.Count; i++) CardButton(cards.transform, "card" + i); // the team's cards, then its skill
        var skill = Node(Node(cards.transform, "skill").transform, "skillBtn", typeof(Image), typeof(Outline));
        Fill((SkillPrepBtn)Selectable(skill, typeof(SkillPrepBtn)));
        var random = Node(t, "RandomCardPanel");
        CardButton(random.transform, "randomCard");
        var detail = Btn(t, "selectPanelDetail").transform; // a tapped card's or skill's detail, the pause panel's view

        var panel = Fill((UIMissionPanel)root.AddComponent(typeof(UIMissionPanel)),
            ("advanceSwitchBtn", switches.Find("advanceSwitchBtn").GetComponent<Button>()),
            ("switchPanelEnocunterSwitchBtn", Switch("encounterSwitchBtn", "Advance/EncounterMode")),
            ("switchPanelInfinitySwitchBtn", Switch("infinitySwitchBtn", "Advance/InfinityMode")),
            ("switchPanelSimulateTrainingSwitchBtn", Switch("simulateTrainingSwitchBtn", "Advance/SimulateTrainingMode")),
            ("skinLftBtn", Btn(t, "skinLftBtn", 1)), ("skinRtBtn", Btn(t, "skinRtBtn", 1)),
            ("selectPanelDetail", detail), ("detailDetailInfo", BattleHud.DetailInfo(detail.gameObject)),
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
        item.SetActive(false); // the template the panel clones a slot from, not a team
    }

    /// <summary>A card button of the team detail (BuildPrepBtn with its outline).</summary>
    private static void CardButton(Transform parent, string name)
    {
        var card = Node(parent, name, typeof(Image), typeof(Outline));
        var button = Fill((BuildPrepBtn)Selectable(card, typeof(BuildPrepBtn)), ("optImgList", Enumerable.Range(0, 5).Select(r => Art<Sprite>("card_rarity" + r)).ToList())); // by rarity
        button.remainText.gameObject.SetActive(false); // shown for a card held more than once
        Node(button.lvImg, "lv", typeof(Image)); // the card's level icon (a card trained past its first level)
    }

    // ------------------------------------------------------------------ task panel

    /// <summary>
    /// The task center's panel (UIMainTaskPanel on the window canvas): the type select (main, daily, achievements),
    /// the main task chapter with its task list, task info and progress bar, the daily task list, the achievements.
    /// </summary>
    private static UIMainTaskPanel TaskPanel(GameObject window)
    {
        var root = Node(window.transform, "UIMainTaskPanel");
        root.SetActive(false);
        var t = root.transform;
        var tasks = Node(Node(t, "taskScroll").transform, "taskList");
        for (var i = 0; i < 2; i++)
            Item(tasks.transform, "task", "taskName:Text", "targetText:Text", "highlight", "lightSweep", "acvIndicator", "getRwdText", "mask", "lockIcon");
        var rewards = Node(t, "rewards");
        var reward = Node(rewards.transform, "reward");
        Node(reward.transform, "mask");
        Node(reward.transform, "acvIndicator");
        Fill((ObjectItem)Selectable(reward, typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)));
        var points = Node(t, "progressPoints");
        var point = Node(points.transform, "point").transform;
        Node(point, "hint");
        var pointItem = Node(point, "reward");
        for (var i = 0; i < 7; i++) Node(pointItem.transform, "part" + i);
        Fill((ObjectItem)Selectable(pointItem, typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)));
        Node(Node(point, "value").transform, "text", typeof(Text));
        var daily = Node(t, "dailyTaskList");
        var dailyItem = Item(daily.transform, "dailyTask", "taskNameText:Text", "taskInfoText:Text", "rwdImg:Image", "highlight", "lightSweep",
            "acvIndicator", "locked", "refreshBtn:Button");
        Node(dailyItem.Find("rwdImg"), "num", typeof(Text));
        Node(dailyItem.Find("refreshBtn"), "text", typeof(Text));
        var claim = Btn(t, "rwdBtn");
        var back = Btn(t, "backBtn");

        var achievements = Table<AchievementTableView>(Node(t, "achieveTaskPanel").transform, "achievements");
        achievements.achievementPrefab = AchievementCell();

        var panel = Fill((UIMainTaskPanel)root.AddComponent(typeof(UIMainTaskPanel)), ("taskList", tasks.transform),
            ("contentAchvmtContentAchievementTableView", achievements), ("achieveTaskPanel", achievements.transform.parent),
            ("mainTaskPanelTaskInfoPanelRewards", rewards.transform), ("barPanelHorizontalPanelList0", points.transform),
            ("dailyTaskList", daily.transform), ("mainTaskPanelTaskInfoPanelRwdBtn", claim.transform), ("backBtnImage", back.image),
            ("chapterImgSprites", new List<Sprite> { Art<Sprite>("chapter_1") }), ("bWindowUI", true), ("bIndie", true),
            ("listenEscapeBtnEvent", true));
        claim.onClick.AddListener(panel.GetReward);
        back.onClick.AddListener(panel.Close); // back to the type select, or out
        root.SetActive(true); // shown in the scene; its Start hides it
        return panel;
    }

    /// <summary>An achievement row (a table view cell): its steps (the first a template), progress and reward.</summary>
    private static Achievement AchievementCell()
    {
        var cell = Engine.Prefab("Achievement");
        cell.AddComponent<RectTransform>();
        cell.AddComponent<VerticalLayoutGroup>();
        var steps = Node(cell.transform, "nodesContent", typeof(HorizontalLayoutGroup));
        var step = Node(steps.transform, "node", typeof(Image));
        Fill(step.AddComponent<AchievementNode>(), ("bgBtn", Selectable(step, typeof(Button))));
        return Fill(cell.AddComponent<Achievement>(), ("nodesContent", steps.transform),
            ("nodesContentHorizontalLayoutGroup", steps.GetComponent<HorizontalLayoutGroup>()));
    }

    /// <summary>A list item: a button with named children ("name" or "name:Type" for a Text, Image or Button child).</summary>
    private static Transform Item(Transform list, string name, params string[] children)
    {
        var item = Node(list, name, typeof(Image));
        Selectable(item, typeof(Button));
        foreach (var child in children)
        {
            var parts = child.Split(':');
            var type = parts.Length < 2 ? null : parts[1] == "Text" ? typeof(Text) : parts[1] == "Button" ? typeof(Button) : typeof(Image);
            var node = type == null ? Node(item.transform, parts[0]) : Node(item.transform, parts[0], type == typeof(Button) ? typeof(Image) : type);
            if (type == typeof(Button)) Selectable(node, type);
        }
        return item.transform;
    }

    private static Button Btn(Transform parent, string name)
    {
        var b = Node(parent, name, typeof(Image));
        return (Button)Selectable(b, typeof(Button));
    }

    // ------------------------------------------------------------------ research panel

    /// <summary>
    /// The research house's panel (UIResearchPanel): its two page buttons, the player upgrade page (a scroll list: a
    /// hint line and an upgrade row as templates), the installation page (its list: an installation row as template)
    /// and the resource bar.
    /// </summary>
    private static UIResearchPanel ResearchPanel(GameObject window)
    {
        var t = Hidden(window, "UIResearchPanel");
        var pages = Node(t, "pageSelect");
        Btn(pages.transform, "playerUgBtn");
        Btn(pages.transform, "installationUgBtn");
        var page = Node(t, "playerUpgradePage");
        var scroll = Node(page.transform, "scroll", typeof(ScrollRect));
        var content = Node(scroll.transform, "content", typeof(VerticalLayoutGroup));
        scroll.GetComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
        var hint = Node(content.transform, "hint", typeof(Image)); // a template: each hint shown is made active
        Node(hint.transform, "text", typeof(Text));
        hint.SetActive(false);
        var row = Node(content.transform, "row", typeof(Image)).transform;
        var bar = Node(row, "bar").transform;
        Node(bar, "icon");
        Node(bar, "frame");
        Node(Node(bar, "level").transform, "step", typeof(Image));
        Node(row, "name", typeof(Text));
        Node(row, "info", typeof(Text));
        Btn(row, "indicator");
        Node(row, "infoParent");
        var materials = Node(row, "materials").transform;
        for (var i = 0; i < 2; i++) Node(Selectable(Node(materials, "material", typeof(Image)), typeof(ItemBtn)).transform, "num", typeof(Text));
        Btn(row, "ugBtn");
        Node(Node(row, "hightlight", typeof(CanvasGroup)).transform, "light");
        var installations = Node(t, "installationUpgradePage");
        var list = Node(installations.transform, "list").transform;
        var installation = Node(list, "row", typeof(Image)).transform; // an installation's row: its level steps, card, name, info and upgrade
        Node(Node(Node(installation, "bar").transform, "level").transform, "step", typeof(Image));
        CardButton(installation, "installation");
        Node(installation, "name", typeof(Text));
        Btn(installation, "indicator");
        Node(Node(installation, "infoParent").transform, "info", typeof(Text));
        var costs = Node(installation, "materials").transform;
        for (var i = 0; i < 2; i++) Node(Selectable(Node(costs, "material", typeof(Image)), typeof(ItemBtn)).transform, "num", typeof(Text));
        Btn(installation, "ugBtn");
        Node(installation, "newIndicator");
        Node(Node(installation, "hightlight", typeof(CanvasGroup)).transform, "light");
        var resources = Node(t, "resourcePage").transform;
        for (var i = 0; i < 3; i++) Node(Selectable(Node(resources, "resource", typeof(Image)), typeof(ItemBtn)).transform, "num", typeof(Text));
        return Shown<UIResearchPanel>(t, ("pageSelectTf", pages.transform), ("playerUpgradePage", page.transform),
            ("installationUpgradePage", installations.transform), ("list", list), ("resourcePage", resources));
    }

    // ------------------------------------------------------------------ market panel

    /// <summary>
    /// The market's panel (UIMarketPanel): its page buttons; the chest page (three chests to pick, their odds list,
    /// open one or ten, the diamond exchange that buys the chests lacking) with the diamond shop's chest stock; the
    /// charge page (the store's SKUs as cards, the buy confirm); the token shop (the monthly card, the token rows), the
    /// bird food shop, the diamond exchange and the recovery, each with its rows and buy sheet; each page's resource bar.
    /// </summary>
    private static UIMarketPanel MarketPanel(GameObject window)
    {
        var t = Hidden(window, "UIMarketPanel");
        var item = Engine.Prefab("PropItem"); // a resource in a page's bar: its icon and count
        item.AddComponent<RectTransform>();
        Node(Node(item.transform, "num").transform, "text", typeof(Text));
        Selectable(item, typeof(ItemExtendBtn));
        PropComponent Bar(Transform page) => Fill(Node(page, "props").AddComponent<PropComponent>(), ("prefab", item));
        Transform Row(Transform parent, string name, params Type[] children) // a node with unnamed children by index
        {
            var row = Node(parent, name, typeof(Image)).transform;
            for (var i = 0; i < children.Length; i++) Node(row, "child" + i, children[i] == null ? new Type[0] : new[] { children[i] });
            return row;
        }
        Transform Labelled(Transform row, int index) { Node(row.GetChild(index), "text", typeof(Text)); return row; }

        var pages = Node(t, "pageSelect").transform;
        var fields = new List<(string, object)> { ("listenEscapeBtnEvent", true) };
        var labels = new[] { "ChestPage", "TokenShopPage", "ChargePage", "BirdFoodPage", "DiamondExchangePage", "RecoveryPage" }; // the tabs' terms
        for (var i = 0; i < 6; i++)
        {
            var page = Btn(pages, "pageSelectBtn" + i);
            Node(page.transform, "text", typeof(Text)).AddComponent<I2.Loc.Localize>().Term = "UI/Market/" + labels[i];
            fields.Add(("pageSelectBtn" + i, page.GetComponent<RectTransform>()));
        }
        var count = Node(Node(pages.GetChild(0), "count").transform, "num", typeof(Text));

        // the chest page
        var chest = Node(t, "chestOpenPage").transform;
        var scroll = Node(chest, "boxScroll");
        var boxes = Node(scroll.transform, "boxes").transform;
        foreach (var name in new[] { "chest_s", "chest_m", "chest_l" })
        {
            var box = Btn(boxes, name);
            box.gameObject.AddComponent<UIMarketBox>().graphic = Node(box.transform, "movie").AddComponent<Spine.Unity.SkeletonGraphic>();
        }
        var odds = Node(Node(chest, "possible").transform, "content").transform;
        Row(odds, "row", typeof(Image), typeof(Text), typeof(Text));
        var one = Row(chest, "openOneBtn", typeof(Text), typeof(Text), typeof(Image));
        var ten = Row(chest, "openTenBtn", typeof(Text), typeof(Text), typeof(Image));
        var own = Node(Node(chest, "own").transform, "num", typeof(Text));
        var exchange = Node(chest, "exchange", typeof(CanvasGroup)).transform;
        var sheet = Row(exchange, "sheet", null, typeof(Text), null, null, null, null, null, null, null, typeof(Text));
        var show = Node(chest, "boxShow");
        fields.AddRange(new (string, object)[]
        {
            ("image1BoxNumTxt0", count.GetComponent<Text>()), ("chestOpenPage", chest), ("gameObjectScrollViewUIMarketBoxScrollView", scroll.AddComponent<UIMarketBoxScrollView>()),
            ("pssbleListContent", odds), ("chestOpenPageOneTimeBtn", Selectable(one.gameObject, typeof(Button))),
            ("chestOpenPageTenTimeBtn", Selectable(ten.gameObject, typeof(Button))), ("image1BoxNumTxt1", own.GetComponent<Text>()),
            ("chestOpenPageExchange", exchange), ("image1GiveupBtn", Btn(sheet, "giveupBtn")), ("image1ConfirmBtn", Btn(sheet, "confirmBtn")),
            ("image1Confirm1", Node(sheet, "lack").GetComponent<RectTransform>()), ("boxShowShowMovieSg", Node(show.transform, "movie").AddComponent<Spine.Unity.SkeletonGraphic>()),
            ("chestOpenPagePropComponent", Bar(chest)),
            // the diamond shop's chest stock (the market table's diamond-to-chest rows)
            ("diamondShopStocks", ServerDataTable.GetConfigs("Market").Cast<Cfg.ServerConfig>()
                .Where(c => c.trigger.e is EMarketId id && id >= EMarketId.diamond2chest_s_1 && id <= EMarketId.diamond2chest_l_10)
                .Select(c => new UIMarketPanel.FStockItem(c)).ToList()),
        });
        fields.Add(("image1FromObjectItem", Fill((ObjectItem)Selectable(Node(sheet, "from"), typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)))));
        fields.Add(("image1ToObjectItem", Fill((ObjectItem)Selectable(Node(sheet, "to"), typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)))));

        // the charge page: the SKUs' cards (icon, item, name, price, free, discount, first-charge, time-limit, extra)
        var charge = Node(t, "chargePage").transform;
        var bg = Row(t, "chargeBgs", null, null, null, null, null); // the cards fill in while their page is hidden
        var cards = Node(bg, "cards").transform;
        var card = Labelled(Labelled(Labelled(Row(cards, "card", typeof(Image), null, typeof(Text), null, null, null, null, null, null), 3), 6), 8);
        Selectable(card.gameObject, typeof(Button));
        Fill((ObjectItem)Selectable(card.GetChild(1).gameObject, typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)));
        var buy = Node(charge, "exchange").transform;
        fields.AddRange(new (string, object)[]
        {
            ("chargePage", charge), ("gameObjectBgsTsfTsfTsfTsfTsf4", bg), ("scrollListTsfTsf1", cards), ("chargePageExchange", buy),
            ("bgCloseBtn", Btn(buy, "closeBtn")), ("bgConfirmBtn", Btn(buy, "confirmBtn")), ("chargePagePropComponent", Bar(charge)),
        });
        Transform Page(string page) // a page with its resource bar
        {
            var p = Node(t, page).transform;
            fields.Add((page, p));
            fields.Add((page + "PropComponent", Bar(p)));
            return p;
        }
        Transform Stock(Transform list) // a list with its stock row: name (2), stock line (3), item (4), price (5: icon, count), free sign (6)
        {
            var row = Row(list, "row", null, null, typeof(Text), typeof(Text), null, null, null);
            Selectable(row.gameObject, typeof(Button));
            Fill((ObjectItem)Selectable(row.GetChild(4).gameObject, typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)));
            Node(row.GetChild(5), "icon", typeof(Image));
            Node(row.GetChild(5), "num", typeof(Text));
            return list;
        }
        Transform Exchange(Transform page, string close, string confirm) // the buy sheet: count picker (6), item bought (7), cost (8)
        {
            var exchange = Node(page, "exchange").transform;
            var sheet = Row(exchange, "sheet", null, null, null, null, null, null, null, null, typeof(Text));
            var picker = sheet.GetChild(6);
            picker.gameObject.AddComponent<MultipleCmp>(); // finds its buttons and slider by name
            Btn(picker, "AddBtn");
            Btn(picker, "SubBtn");
            Node(picker, "Slider", typeof(Slider));
            Node(sheet.GetChild(7), "icon", typeof(Image));
            Node(sheet.GetChild(7), "num", typeof(Text));
            Node(sheet.GetChild(8), "icon", typeof(Image));
            fields.AddRange(new (string, object)[] { (close, Btn(sheet, "closeBtn")), (confirm, Btn(sheet, "confirmBtn")) });
            return exchange;
        }

        // the token shop: the monthly card (its remaining days, buy with its price and double sign, the card's diamonds
        // button), the token rows and the buy sheet
        var token = Page("tokenShopPage");
        var gifts = Node(Node(token, "gifts").transform, "content").transform;
        var monthly = Node(gifts, "monthCard").transform;
        Node(Node(monthly, "days").transform, "text", typeof(Text));
        var buyCard = Btn(monthly, "buyBtn").transform;
        Node(buyCard, "bg");
        var cost = Node(buyCard, "price").transform;
        Node(Node(cost, "num", typeof(Text)).transform, "icon", typeof(Image));
        Node(cost, "double");
        var diamonds = Node(Btn(monthly, "diamondsBtn").transform, "diamonds").transform;
        Node(monthly, "title", typeof(Text)).AddComponent<I2.Loc.Localize>().Term = "UI/Market/token2monthCard"; // after the children read by index
        for (var i = 0; i < 3; i++) Node(diamonds, "part" + i);
        var tokens = Node(token, "list").transform;
        // a token row: item (1), name (2), price (3: icon, count), free (4), remaining time (5), first sign (6), sold out (7), red dot (8)
        var row = Row(tokens, "row", null, null, typeof(Text), null, null, typeof(Text), null, null, null);
        Selectable(row.gameObject, typeof(Button));
        Fill((ObjectItem)Selectable(row.GetChild(1).gameObject, typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)));
        Node(row.GetChild(3), "icon", typeof(Image));
        Node(row.GetChild(3), "num", typeof(Text));
        var sold = Node(token, "exchange").transform;
        fields.AddRange(new (string, object)[] { ("contentGiftList", gifts), ("scrollListTsf0", tokens), ("tokenShopPageExchange", sold),
            ("diamondLvSprites", Enumerable.Range(0, 7).Select(i => Art<Sprite>("diamond_lv" + i)).ToList()), // a diamond row's picture by its count
            ("bgTokenCloseBtn", Btn(sold, "closeBtn")), ("bgTokenConfirmBtn", Btn(sold, "confirmBtn")) });

        // the bird food shop, the diamond exchange and the recovery (its tip line; a row's held count with its icon)
        var food = Page("birdFoodPage");
        fields.AddRange(new (string, object)[] { ("scrollListBirdFood", Stock(Node(food, "list").transform)),
            ("birdFoodPageExchange", Exchange(food, "bgCloseBtn0", "bgConfirmBtn0")) });
        var diamond = Page("diamondExchangePage");
        fields.AddRange(new (string, object)[] { ("scrollListDiamond", Stock(Node(diamond, "list").transform)),
            ("diamondExchangePageExchange", Exchange(diamond, "diamondBgCloseBtn", "diamondBgConfirmBtn")) });
        var recovery = Page("recoveryPage");
        var recovered = Stock(Node(recovery, "list").transform);
        var bgs = Row(recovery, "bgs", null, null);
        Node(bgs.GetChild(1), "title");
        Node(bgs.GetChild(1), "tip", typeof(Text));
        Node(recovered.GetChild(0).GetChild(3), "label");
        Node(Node(recovered.GetChild(0).GetChild(3), "own", typeof(Text)).transform, "icon", typeof(Image));
        fields.AddRange(new (string, object)[] { ("scrollListRecovery", recovered), ("recoveryPanelBgs", bgs),
            ("recoveryPageExchange", Exchange(recovery, "diamondBgCloseBtn1", "diamondBgConfirmBtn1")) });
        var left = Node(t, "leftBtn", typeof(Image));
        Selectable(left, typeof(Button));
        fields.Add(("leftBtnSg", left.AddComponent<Spine.Unity.SkeletonGraphic>()));

        return Shown<UIMarketPanel>(t, fields.ToArray());
    }

    // ------------------------------------------------------------------ decoration panel

    /// <summary>
    /// The decoration board's panel (UIDecorationPanel): the camp scenes' list (a row template with its name and red
    /// dot), the selected scene's picture with its locked mark, the unlock line, travel (confirm) and back.
    /// </summary>
    private static UIDecorationPanel DecorationPanel(GameObject window)
    {
        var t = Hidden(window, "UIDecorationPanel");
        var list = Node(t, "sceneList");
        var row = Btn(list.transform, "scene");
        Node(row.transform, "name", typeof(Text));
        Node(row.transform, "redDot").AddComponent<RedNoteBehaviour>();
        var picture = Node(t, "sceneImg", typeof(Image));
        Node(picture.transform, "locked", typeof(Text));
        var confirm = Btn(t, "confirmBtn");
        var panel = Shown<UIDecorationPanel>(t, ("sceneList", list.transform), ("sceneImg", picture.GetComponent<Image>()), ("confirmBtn", confirm.transform));
        confirm.onClick.AddListener(panel.Confirm);
        return panel;
    }

    // ------------------------------------------------------------------ train camp panel

    /// <summary>
    /// The train camp's panel (UITrainCampPanel): the card list (a card button template) and the team list (a team
    /// button: its image and name) behind the team switch, the selected card's picture, name and level blocks, its
    /// details (a DetailInfo in its train camp style: the property rows, the level blocks) and the upgrade button held
    /// down (ButtonLongPress) with the level's price line (icon and count) and its lock mask.
    /// </summary>
    private static UITrainCampPanel TrainCampPanel(GameObject window)
    {
        var t = Hidden(window, "UITrainCampPanel");
        var cards = Node(t, "cardPanelCard", typeof(ScrollRect));
        var cardList = Node(cards.transform, "cardList");
        CardButton(cardList.transform, "card");
        var teams = Node(t, "cardPanelTeam", typeof(ScrollRect));
        var teamList = Node(teams.transform, "teamList");
        var team = Btn(teamList.transform, "team");
        Node(team.transform, "image", typeof(Image), typeof(Outline));
        Node(team.transform, "name", typeof(Text));
        var layout = Node(t, "layout").transform;
        var upgrade = (ButtonLongPress)Selectable(Node(layout, "bg", typeof(Image)), typeof(ButtonLongPress));
        var materials = Node(layout, "materials").transform;
        var material = Node(materials, "material").transform;
        Node(material, "icon", typeof(Image));
        Node(material, "num", typeof(Text));
        var mask = Node(layout, "ugBtnMask");
        Node(mask.transform, "text", typeof(Text));
        var picture = Node(t, "imgPanel").transform;
        var skeleton = Node(picture, "skeleImg", typeof(Spine.Unity.SkeletonGraphic), typeof(SkeletonAnimationController));
        Transform Blocks(Transform parent) // the level blocks, one a level of the server's train prices
        {
            var blocks = Node(parent, "levelProgressBlocks").transform;
            for (var i = 0; i < TeamManager.Instance.lvUpgradeCost.Count; i++) Node(blocks, "block" + i, typeof(Image));
            return blocks;
        }
        var detail = Node(t, "rightDetailInfo");
        var properties = Node(detail.transform, "properties");
        var texts = new List<(string, object)>();
        foreach (var property in new[] { "hp", "atkSpd", "dmg", "def", "range", "heal" })
            texts.Add((property + "Text", Node(Node(Node(properties.transform, property + "Row").transform, property).transform, "val", typeof(Text)).GetComponent<Text>()));
        var info = Fill(detail.AddComponent<DetailInfo>(), texts.Concat(new (string, object)[] { ("style", DetailInfoStyle.TrainDetail),
            ("levelProgressBlocks", Blocks(detail.transform)), ("properties", properties.GetComponent<RectTransform>()) }).ToArray());
        Node(info.cardTypeParent, "CardType", typeof(Text));
        return Shown<UITrainCampPanel>(t, ("cardPanelCard", cards.GetComponent<RectTransform>()), ("cardList", cardList.GetComponent<RectTransform>()),
            ("cardPanelTeam", teams.GetComponent<RectTransform>()), ("teamList", teamList.GetComponent<RectTransform>()),
            ("layoutBgBtn", upgrade), ("layoutMaterialsLayout", materials.GetComponent<RectTransform>()), ("ugBtnMask", mask),
            ("imgPanelSkeleImgSg", skeleton.GetComponent<Spine.Unity.SkeletonGraphic>()), ("levelProgressBlocks", Blocks(picture)),
            ("rightDetailInfo", info));
    }

    // ------------------------------------------------------------------ mail panel

    /// <summary>
    /// The mail building's panel (UIMailPanel): the mail list (a table view reusing its mail cells), the selected
    /// mail with its attachments, claim and delete, and "claim all" and "delete all".
    /// </summary>
    private static UIMailPanel MailPanel(GameObject window)
    {
        var t = Hidden(window, "UIMailPanel");
        var cell = Engine.Prefab("MailCell");
        cell.AddComponent<RectTransform>();
        Fill(cell.AddComponent<MailCell>(), ("names", Enum.GetValues(typeof(MailCell.MailIconType)).Cast<MailCell.MailIconType>()
            .ToDictionary(t => t, t => "MailUI_" + (int)t)));
        var table = Table<MailTableView>(t, "mailTable");
        table.cellPrefab = cell.GetComponent<MailCell>();
        var layout = Node(t, "showRewardLayout");
        Fill((ObjectItem)Selectable(Node(layout.transform, "reward"), typeof(Button)).gameObject.AddComponent(typeof(ObjectItem)));
        var panel = Shown<UIMailPanel>(t, ("contentEmailsMailTableView", table), ("showRewardLayout", layout.transform), ("listenEscapeBtnEvent", true));
        foreach (var button in new[] { panel.showClaimBtn, panel.showDeleteBtn, panel.bgReadBtn, panel.bgDeleteBtn })
            Node(button.transform, "text", typeof(Text));
        return panel;
    }

    /// <summary>A window panel's root on the window canvas (named as its class), hidden while its parts are built.</summary>
    private static Transform Hidden(GameObject window, string name)
    {
        var root = Node(window.transform, name);
        root.SetActive(false);
        return root.transform;
    }

    /// <summary>The window panel on its built root (indie, with its fields), its back button closing it; shown in the scene, its Start hides it.</summary>
    private static T Shown<T>(Transform root, params (string field, object value)[] fields) where T : UIPanel
    {
        var panel = Fill((T)root.gameObject.AddComponent(typeof(T)), fields.Concat(new (string, object)[] { ("bWindowUI", true), ("bIndie", true) }).ToArray());
        Btn(root, "backBtn").onClick.AddListener(panel.Close);
        root.gameObject.SetActive(true);
        return panel;
    }

    /// <summary>A table view: its scroll rect with viewport and content, the view on it.</summary>
    private static T Table<T>(Transform parent, string name) where T : UIKit.UITableView
    {
        var go = Node(parent, name, typeof(Image));
        var viewport = Node(go.transform, "Viewport", typeof(Image));
        var content = Node(viewport.transform, "Content");
        var scroll = go.AddComponent<ScrollRect>();
        scroll.viewport = viewport.GetComponent<RectTransform>();
        scroll.content = content.GetComponent<RectTransform>();
        return go.AddComponent<T>();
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
    /// placeholder, a [Serializable] class, list, array or dictionary an empty one (as Unity's serialiser leaves them).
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
            if (type.IsAbstract || type.IsInterface || depth <= 0 || type.Name.EndsWith("Manager") || type.Name.EndsWith("Controller")
                || type.Assembly == GameCode && Regex.IsMatch(name, "^(selected|current|last)")) return null; // a selection the panel makes
            if (type == typeof(Transform) || type == typeof(RectTransform)) // a text line, or a graphic
                return Node(parent, name, name.Contains("Text") || Regex.IsMatch(name, "(Name|Info|Title)\\d*$") ? typeof(Text) : typeof(Image)).transform;
            var go = Node(parent, name);
            if (type == typeof(ObjectItem)) Selectable(go, typeof(Button)); // an item shows its detail on a tap
            var component = typeof(Selectable).IsAssignableFrom(type) ? Selectable(go, type) : go.AddComponent(type);
            if (type.Assembly == GameCode) Fill(component, depth - 1);
            return component;
        }
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Framework.Resource.Reference<>)) // art by path
        {
            var reference = Activator.CreateInstance(type);
            type.GetField("path").SetValue(reference, new Framework.Resource.ReferencePath { path = $"Assets/Art/UI/{name.TrimStart('_')}.png" });
            return reference;
        }
        if (type == typeof(ObjectItem.TransformSettings)) return new ObjectItem.TransformSettings { scale = 1 }; // Odin-serialized
        if (type == typeof(string) || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return null;
        if (type.IsClass && (type.Assembly == GameCode && type.IsSerializable || typeof(IEnumerable).IsAssignableFrom(type)) && type.GetConstructor(Type.EmptyTypes) != null)
            return Activator.CreateInstance(type);
        return null;
    }

    // ------------------------------------------------------------------ library (encyclopedia)

    /// <summary>
    /// What the library's encyclopedia reads from the managers' prefabs: StageManager's stages (each its picture; the
    /// sea, the first stage, open from the start), the camp's assistant (NpcManager's NPC every camp holds) as a prop
    /// prefab, and the installations' rows (BattleFx.cs, Cards.cs) as found in every stage, unless their row names its
    /// stage (the war banner, the sea's).
    /// </summary>
    private static void Encyclopedia(Func<string, GameObject> template, PropManager props)
    {
        var stages = template("StageManager").GetComponent<StageManager>();
        foreach (var stage in new[] { EStage.all, EStage.sea, EStage.desert, EStage.snowfield, EStage.swamp })
            stages.StageInfoDict[stage] = new EStageInfo { img = Art<Sprite>("stage_" + stage), bgImg = Art<Sprite>("stage_bg_" + stage) };
        stages.UnlockedStage = new List<EStage> { EStage.sea };
        PlainProp(props, EPropId.npc_assistant, "Npc");
        foreach (var data in template("CraftManager").GetComponent<CraftManager>().InstallationDatasDict.Values.Where(d => d.stage == EStage.none))
            data.stage = EStage.all;
    }

    /// <summary>A plain prop prefab (its icon, no price) registered at its path in PropManager's folder.</summary>
    private static void PlainProp(PropManager props, EPropId id, string folder)
    {
        var prop = Engine.Prefab(id.ToString()).AddComponent<Prop>();
        (prop.id, prop.Image, prop.contains) = (id, Art<Sprite>(id.ToString()), new FPropNum[0]);
        props.idPropPathDict[id] = $"Assets/Prefabs/Props/{folder}/{id}.prefab";
        Engine.RegisterAsset(props.idPropPathDict[id], prop.gameObject);
    }

    /// <summary>
    /// The library's panel (UIEncyclopediaPanel): the pick page (a title, then the cards, enemies, installations and
    /// NPCs buttons) and the four pages, each with its top bar (its back button goes to the pick page; the page's name).
    /// </summary>
    private static UIEncyclopediaPanel EncyclopediaPanel(GameObject window)
    {
        var t = Hidden(window, "UIEncyclopediaPanel");
        var pick = Node(t, "pickPanel");
        Node(pick.transform, "title", typeof(Text)).AddComponent<I2.Loc.Localize>().Term = "UI/Encyclopedia/Title";
        foreach (var (page, term) in new[] { ("cardsBtn", "Cards"), ("enemiesBtn", "Enemy"), ("installationsBtn", "Installation"), ("npcsBtn", "Npc") })
            Node(Btn(pick.transform, page).transform, "text", typeof(Text)).AddComponent<I2.Loc.Localize>().Term = "UI/Encyclopedia/" + term;
        var fields = new List<(string, object)> { ("pickPanel", pick.transform), ("listenEscapeBtnEvent", true) };
        foreach (var (page, types, items) in new[] { ("card", "team", "card"), ("enemy", "stage", "enemy"), ("installation", "stage", "installation"), ("npc", null, "npc") })
        {
            var panel = EncyclopediaPage(t, page + "Panel", types, items);
            var top = Fill(Node(panel, "top").AddComponent<UIPanelTop>(), ("targetPanel", panel), ("labelTerm", new I2Term("UI/Encyclopedia/Title")));
            fields.Add((page + "Panel", panel));
            fields.Add((page + "UIPanelTop", top));
        }
        return Shown<UIEncyclopediaPanel>(t, fields.ToArray());
    }

    /// <summary>
    /// An encyclopedia page: its type list (teams or stages, an item template: image with outline, name) and its item
    /// list (a card button template) behind the switch (its question mark, picture, icon, name, info and button), the
    /// pages' numbers (a template), the selected item's name, picture (art, background, level mark, skeleton) and the
    /// encounters or camp scenes it is found in (a line template).
    /// </summary>
    private static Transform EncyclopediaPage(Transform parent, string name, string types, string items)
    {
        var page = Node(parent, name).transform;
        if (types != null)
        {
            var type = Btn(Node(Node(page, types).transform, types + "List").transform, "type");
            Node(type.transform, "image", typeof(Image), typeof(Outline));
            Node(type.transform, "name", typeof(Text));
            var toggle = Node(page, "switch").transform;
            foreach (var part in new[] { "question", "image", "icon" }) Node(toggle, part, typeof(Image));
            foreach (var part in new[] { "name", "info" }) Node(toggle, part, typeof(Text));
            Btn(toggle, "switchBtn");
        }
        CardButton(Node(Node(Node(page, items).transform, items + "List").transform, "list").transform, "item");
        Node(Node(page, "pagination").transform, "number", typeof(Text), typeof(Button));
        var title = Node(page, "namePanel").transform;
        Node(title, "bg", typeof(Image));
        Node(title, "name", typeof(Text));
        var picture = Node(page, "imgPanel").transform;
        Node(picture, "cardDetailImgBg", typeof(Image));
        Node(picture, "img", typeof(Image));
        Node(Node(picture, "lvBg").transform, "lv", typeof(Image));
        Node(picture, "skeleImg", typeof(Spine.Unity.SkeletonGraphic), typeof(SkeletonAnimationController));
        Node(Node(Node(page, "right").transform, "unlocks").transform, "line", typeof(Text));
        page.gameObject.SetActive(false);
        return page;
    }
}
