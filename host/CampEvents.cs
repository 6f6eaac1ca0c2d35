using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dialogs, tutorial events, guides, cutscenes, settings, language, audio, feedback and the debug console.
/// Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class CampEvents
{
    /// <summary>A UI child of parent (a RectTransform with the given components).</summary>
    static GameObject Ui(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Ui<T>(GameObject parent, string name) where T : Component => Ui(parent, name, typeof(T)).GetComponent<T>();

    /// <summary>A text child showing a term of Localization.csv (I2's Localize relocalizes it on a language switch).</summary>
    static Text Label(GameObject parent, string name, string term)
    {
        var text = Ui<Text>(parent, name);
        if (term != null) text.gameObject.AddComponent<I2.Loc.Localize>().Term = term;
        return text;
    }

    /// <summary>A button with a label child (the label's term, if any).</summary>
    static Button Btn(GameObject parent, string name, string term = null)
    {
        var button = Ui(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();
        button.image = button.GetComponent<Image>();
        Label(button.gameObject, "Text", term);
        return button;
    }

    /// <summary>A settings toggle: its first child shows when off, its second when on, its label after them in both; in a group.</summary>
    static Toggle Choice(GameObject parent, string name, ToggleGroup group, string term = null)
    {
        var toggle = Ui<Toggle>(parent, name);
        Ui(toggle.gameObject, "off", typeof(Image));
        Ui(toggle.gameObject, "on", typeof(Image));
        Label(toggle.gameObject, "Text", term);
        toggle.group = group;
        return toggle;
    }

    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register()
    {
        Engine.RegisterAsset("Assets/Prefabs/UI/Component/DialogView.prefab", DialogViewPrefab());
        PauseSettings();
        Engine.RegisterAsset(EventManager, EventManagerPrefab());

        // The rate-the-game prompt (UIManager.EvaluatePanel): go to the store, or close.
        var evaluate = Engine.Prefab("UIEvaluatePanel");
        evaluate.SetActive(false); // Startup shows it where a store can take the review
        evaluate.AddComponent<RectTransform>();
        Scenes.Add(evaluate, "UIEvaluatePanel", ("jumpBtn", Btn(evaluate, "EvaluateJumpBtn")), ("closeBtn", Btn(evaluate, "EvaluateCloseBtn")));
        Engine.RegisterAsset(UIEvaluatePanel.path, evaluate);
    }

    /// <summary>The camp's guide cutscene (CutsceneManager.CutsceneDict): its timeline holds a step that waits for a click.</summary>
    public const string GuideCutscene = "camp_guide";

    /// <summary>The camp's story cutscene, the main task progress point's reward: the camera takes in its director
    /// beside its speaker, the speaker's line of dialog (Cutscene/camp_story/0), then the dialog put away.</summary>
    public const string StoryCutscene = "camp_story";

    /// <summary>A cutscene prefab: its director plays a timeline whose "DirectorController" track (bound to it) holds clips.</summary>
    static DirectorController Cutscene(string id, Action<UnityEngine.Timeline.TrackAsset> clips, params Transform[] actors)
    {
        var prefab = Engine.Prefab(id);
        var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
        clips(timeline.CreateTrack<UnityEngine.Timeline.PlayableTrack>(null, "DirectorController"));
        var director = prefab.AddComponent<UnityEngine.Playables.PlayableDirector>();
        director.playOnAwake = false;
        director.playableAsset = timeline;
        var controller = prefab.AddComponent<DirectorController>();
        controller.id = new CutsceneId { id = id };
        foreach (var actor in actors) actor.SetParent(prefab.transform, false);
        controller.actors = actors.ToList();
        return controller;
    }

    /// <summary>A Timeline Ez Events clip of the track: as it starts it calls the bound DirectorController's method.</summary>
    static void Event(UnityEngine.Timeline.TrackAsset track, double duration, string method, params object[] arguments)
    {
        var clip = track.CreateClip<Bizzini.TimelineEzEvents.EzEventsClip>();
        clip.duration = duration;
        var ez = (Bizzini.TimelineEzEvents.EzEventsClip)clip.asset;
        (ez.LinkedTimelineClip, ez.methodName, ez.arguments) = (clip, method, arguments);
    }

    static DirectorController StoryDirector() => Cutscene(StoryCutscene, track =>
    {
        Event(track, 0.5, "FocusMainActor");
        Event(track, 2, "SetInfo", 0);
        Event(track, 0.5, "DisableInfo");
    }, new GameObject("speaker").transform);

    /// <summary>The confirm / retry pop-up DialogController spawns on the dialog canvas.</summary>
    static GameObject DialogViewPrefab()
    {
        var root = Engine.Prefab("DialogView");
        root.AddComponent<RectTransform>();
        var bg = Ui(root, "BgBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
        var title = Ui<Text>(root, "TitleText");
        var close = Btn(root, "CloseBtn");
        var info = Ui<Text>(root, "InfoText");
        var items = Ui(root, "BottomItems").GetComponent<RectTransform>();
        var confirm = Btn(items.gameObject, "ConfirmBtn");
        var cancel = Btn(items.gameObject, "CancelBtn");
        var view = root.AddComponent<DialogView>();
        (view.bgBtn, view.topTitleTxt, view.titleCloseBtn, view.bottomInfoTxt, view.bottomItems) = (bg, title, close, info, items);
        (view.layoutConfirmBtn, view.confirmText) = (confirm, confirm.GetComponentInChildren<Text>(true));
        (view.layoutCancelBtn, view.cancelText) = (cancel, cancel.GetComponentInChildren<Text>(true));
        return root;
    }

    /// <summary>
    /// The settings pages of the pause panel (the camp opens it from its settings button, a battle from its pause
    /// button): audio, graphics, game, language and other. They fill the registered pause panel's UIPauseSetting
    /// (its tabs and pages, where it has them); without one, a pause panel with a back bar is registered here.
    /// </summary>
    static void PauseSettings()
    {
        var pause = Engine.LoadAsset(UIPausePanel.path, typeof(GameObject)) as GameObject;
        var setting = pause ? pause.GetComponentInChildren<UIPauseSetting>(true) : null;
        if (setting && setting.audioPanel && setting.audioPanel.GetComponent<UIAudioSetting>()) return;
        if (!setting)
        {
            pause = Engine.Prefab("UIGamePausePanel");
            pause.AddComponent<RectTransform>();
            var panel = pause.AddComponent<UIPausePanel>();
            panel.statusBtn = Btn(pause, "statusBtn", "UI/GamePausePanel/Status").transform;
            panel.settingBtn = Btn(pause, "settingBtn", "UI/GamePausePanel/Setting").transform;
            panel.btns = Ui(pause, "btns").transform;
            Btn(panel.btns.gameObject, "retryBtn", "UI/GamePausePanel/Retry");
            panel.backTownBtn = Btn(panel.btns.gameObject, "giveupBtn", "UI/GamePausePanel/Giveup");
            panel.saveBtn = Btn(panel.btns.gameObject, "saveBtn");
            panel.bgLeft = Ui(pause, "bgLeft").transform;
            panel.bgRight = Ui(pause, "bgRight").transform;
            var status = Ui(pause, "status");
            status.SetActive(false);
            panel.status = status.AddComponent<UIPauseStatus>();
            var top = Ui(pause, "UIPanelTop").AddComponent<UIPanelTop>();
            top.targetPanel = pause.transform;
            top.backBtn = Btn(top.gameObject, "SettingBackBtn");
            top.backBtnImage = top.backBtn.image;
            top.backBtnLbTxt = Ui<Text>(top.gameObject, "label");
            top.gameObjectSubNameTxt = Ui<Text>(top.gameObject, "subName");
            top.labelTerm = new I2Term("UI/GamePausePanel/Setting");
            top.propIds = new EPropId[0];
            top.propComponent = Ui(top.gameObject, "props").AddComponent<PropComponent>();
            panel.uIPanelTop = top;
            setting = panel.setting = Ui(pause, "setting").AddComponent<UIPauseSetting>();
            Engine.RegisterAsset(UIPausePanel.path, pause);
        }
        SettingPages(setting);
    }

    /// <summary>The five pages of the settings and their tab buttons (each tab's second child is its label).</summary>
    static void SettingPages(UIPauseSetting setting)
    {
        var root = setting.gameObject;
        var tabs = setting.audioBtn ? setting.audioBtn.transform.parent.gameObject : Ui(root, "tabs");
        Button Tab(Button tab, string name, string term)
        {
            if (!tab)
            {
                tab = Ui(tabs, name, typeof(Image), typeof(Button)).GetComponent<Button>();
                Ui(tab.gameObject, "icon", typeof(Image));
                Ui<Text>(tab.gameObject, "label");
            }
            tab.transform.GetChild(1).gameObject.AddComponent<I2.Loc.Localize>().Term = term; // its label
            return tab;
        }
        GameObject Page(Transform page, string name) => page ? page.gameObject : Ui(root, name);
        setting.audioBtn = Tab(setting.audioBtn, "audioBtn", "UI/Setting/Audio");
        setting.graphyBtn = Tab(setting.graphyBtn, "graphyBtn", "UI/Setting/Graphy");
        setting.gameBtn = Tab(setting.gameBtn, "gameBtn", "UI/Setting/Game");
        setting.languageBtn = Tab(setting.languageBtn, "languageBtn", "UI/Setting/Language");
        setting.otherBtn = Tab(setting.otherBtn, "otherBtn", "UI/Setting/Other");

        // Audio: the mute toggles (a knob image with its label) and the volume sliders.
        var audio = Page(setting.audioPanel, "audioPanel");
        foreach (var (name, music) in new[] { ("musicToggle", true), ("sfxToggle", false) })
        {
            var toggle = Ui<MusicSFXToggle>(audio, name);
            toggle.bMusic = music;
            Ui<Text>(Ui(toggle.gameObject, "knob", typeof(Image)), "label");
        }
        Ui<Slider>(audio, "musicSlider");
        Ui<Slider>(audio, "sfxSlider");
        audio.AddComponent<UIAudioSetting>();
        setting.audioPanel = audio.transform;

        // Graphics: quality (low, high) and frame rate (30, 60).
        var graphy = Page(setting.graphyPanel, "graphyPanel").AddComponent<UIGraphySetting>();
        graphy.graphyToggleGrp = Ui<ToggleGroup>(graphy.gameObject, "graphyGroup");
        graphy.graphyToggle1 = Choice(graphy.graphyToggleGrp.gameObject, "graphyToggle1", graphy.graphyToggleGrp, "UI/Setting/GraphyLow");
        graphy.graphyToggle2 = Choice(graphy.graphyToggleGrp.gameObject, "graphyToggle2", graphy.graphyToggleGrp, "UI/Setting/GraphyHigh");
        graphy.fpsToggleGrp = Ui<ToggleGroup>(graphy.gameObject, "fpsGroup");
        graphy.fpsToggle1 = Choice(graphy.fpsToggleGrp.gameObject, "fpsToggle1", graphy.fpsToggleGrp, "UI/Setting/Fps30");
        graphy.fpsToggle2 = Choice(graphy.fpsToggleGrp.gameObject, "fpsToggle2", graphy.fpsToggleGrp, "UI/Setting/Fps60");
        setting.graphyPanel = graphy.transform;

        // Game: placing mode and scale, camera mode, drag offset.
        var game = Page(setting.gamePanel, "gamePanel").AddComponent<UIGameSetting>();
        game.placeMode = Ui(game.gameObject, "placeMode").transform;
        game.placeScale = Ui(game.gameObject, "placeScale").transform;
        game.cameraModePanel = Ui(game.gameObject, "cameraMode").transform;
        game.placeModeToggleGrp = game.placeMode.gameObject.AddComponent<ToggleGroup>();
        game.placeScaleToggleGrp = game.placeScale.gameObject.AddComponent<ToggleGroup>();
        game.cameraModeToggleGrp = game.cameraModePanel.gameObject.AddComponent<ToggleGroup>();
        game.modeToggle1 = Choice(game.placeMode.gameObject, "modeToggle1", game.placeModeToggleGrp, "UI/Setting/PlaceTap");
        game.modeToggle2 = Choice(game.placeMode.gameObject, "modeToggle2", game.placeModeToggleGrp, "UI/Setting/PlaceDrag");
        game.modeToggle3 = Choice(game.placeMode.gameObject, "modeToggle3", game.placeModeToggleGrp, "UI/Setting/PlaceDragDrop");
        game.scaleToggle1 = Choice(game.placeScale.gameObject, "scaleToggle1", game.placeScaleToggleGrp, "Common/Close");
        game.scaleToggle2 = Choice(game.placeScale.gameObject, "scaleToggle2", game.placeScaleToggleGrp, "UI/Setting/ScaleWide");
        game.scaleToggle3 = Choice(game.placeScale.gameObject, "scaleToggle3", game.placeScaleToggleGrp, "UI/Setting/ScaleNarrow");
        game.cameraModeToggle1 = Choice(game.cameraModePanel.gameObject, "cameraModeToggle1", game.cameraModeToggleGrp, "UI/Setting/CameraFollow");
        game.cameraModeToggle2 = Choice(game.cameraModePanel.gameObject, "cameraModeToggle2", game.cameraModeToggleGrp, "UI/Setting/CameraFixed");
        var drag = Ui<ToggleGroup>(game.gameObject, "dragOffset");
        game.dragOffsetToggle1 = Choice(drag.gameObject, "dragOffsetToggle1", drag, "Common/Open");
        game.dragOffsetToggle2 = Choice(drag.gameObject, "dragOffsetToggle2", drag, "Common/Close");
        Label(Ui<TutoToggle>(game.gameObject, "tutoToggle").gameObject, "Text", "UI/Setting/SkipTutorial"); // on: tutorials off
        setting.gamePanel = game.transform;

        // Language: one toggle a language the page offers, each labelled in its own language.
        var language = Page(setting.languagePanel, "languagePanel").AddComponent<UILanguageSetting>();
        language.languageGroup = language.gameObject.AddComponent<ToggleGroup>();
        var names = new[] { "简体中文", "English", "Русский", "Português", "Español", "日本語", "繁體中文", "한국어" };
        var toggles = Enumerable.Range(1, 8).Select(i => Choice(language.gameObject, "languageToggle" + i, language.languageGroup)).ToArray();
        for (var i = 0; i < 8; i++) toggles[i].GetComponentInChildren<Text>(true).text = names[i];
        (language.languageToggle1, language.languageToggle2, language.languageToggle3, language.languageToggle4) = (toggles[0], toggles[1], toggles[2], toggles[3]);
        (language.languageToggle5, language.languageToggle6, language.languageToggle7, language.languageToggle8) = (toggles[4], toggles[5], toggles[6], toggles[7]);
        setting.languagePanel = language.transform;

        // Other: gift code, agreements, personalised ads, service, return to title, log out, deletion, guest bind.
        var other = Page(setting.otherPanel, "otherPanel").AddComponent<UIOtherSetting>();
        var gift = Ui(other.gameObject, "giftCode");
        other.inputField = Ui<InputField>(gift, "giftCodeInput");
        other.keyBtn = Btn(gift, "giftCodeBtn", "UI/OtherPanel/Exchange");
        other.protPanel = Ui(other.gameObject, "protPanel").transform;
        other.userProtBtn = Btn(other.protPanel.gameObject, "userProtBtn", "UI/OtherPanel/UserProt");
        other.privateProtBtn = Btn(other.protPanel.gameObject, "privateProtBtn", "UI/OtherPanel/PrivateProt");
        other.otherPanel = Ui(other.gameObject, "accountPanel").transform;
        other.adPersonalizedBtn = Btn(other.otherPanel.gameObject, "adPersonalizedBtn");
        other.serviceBtn = Btn(other.otherPanel.gameObject, "serviceBtn", "UI/OtherPanel/Service");
        other.logOutBtn = Btn(other.otherPanel.gameObject, "logOutBtn", "UI/OtherPanel/LogOut");
        other.cancellationBtn = Btn(Ui(other.otherPanel.gameObject, "cancellation"), "cancellationBtn", "UI/OtherPanel/Cancellation");
        other.guestBindBtn = Btn(other.otherPanel.gameObject, "guestBindBtn", "UI/OtherPanel/GuestBind");
        other.returnPanel = Ui(other.gameObject, "returnPanel").transform;
        other.returnTitleBtn = Btn(other.returnPanel.gameObject, "returnTitleBtn", "UI/OtherPanel/ReturnTitle");
        var filings = Ui(other.gameObject, "filings");
        other.filingsPanel = Ui(filings, "filingsPanel").transform;
        other.joinTitle = Ui<Text>(filings, "joinTitle");
        setting.otherPanel = other.transform;

        foreach (var page in new[] { audio, graphy.gameObject, game.gameObject, language.gameObject, other.gameObject }) page.SetActive(false);
    }

    /// <summary>
    /// InteractEventManager's prefab: a scene object of the camp and of each battle (its events hook into the scene's
    /// managers when it starts), holding the story dialog panel and the tutorial overlay on its canvas, and its events.
    /// </summary>
    public const string EventManager = "Assets/Prefabs/Res/Managers/InteractEventManager.prefab";

    static GameObject EventManagerPrefab()
    {
        var prefab = Engine.Prefab("InteractEventManager");
        var events = (InteractEventManager)Scenes.Add(prefab, "InteractEventManager");
        var canvas = Ui(prefab, "EventCanvas", typeof(Canvas));
        // The story dialog panel on InteractEventManager's canvas (WindowCanvasRegister hands it to UIManager):
        // the line's text in a box that shakes on a new line, the speaker's portraits and skeletons left and right.
        var dialog = Ui(canvas, "UIDialogPanel");
        var box = Ui(dialog, "box", typeof(Image));
        Scenes.Add(dialog, "UIDialogPanel", ("textContent", Ui<Text>(box, "content")),
            ("image", Ui<Image>(dialog, "image")), ("rightImage", Ui<Image>(dialog, "rightImage")),
            ("skeletonComp", Ui<Spine.Unity.SkeletonGraphic>(dialog, "skeleton")),
            ("rightSkeletonComp", Ui<Spine.Unity.SkeletonGraphic>(dialog, "rightSkeleton")));

        // The tutorial steps' overlay on the same canvas: black background and mask, info board, hand, click block.
        events.blackBackground = Ui(canvas, "blackBackground", typeof(Image)).transform;
        events.blackBgMask = Ui(canvas, "blackBgMask", typeof(Image)).transform;
        events.blackBgMaskVfx = Ui(events.blackBgMask.gameObject, "vfx").GetComponent<RectTransform>();
        events.uiBlock = Ui(canvas, "uiBlock").transform;
        events.infoBoard = Ui(Ui(canvas, "infoBoardAnchor"), "infoBoard", typeof(CanvasGroup), typeof(InfoBoardController)).transform; // it moves its anchor on the canvas
        Ui<Text>(events.infoBoard.gameObject, "Text");
        events.importantInfoBoard = Ui(canvas, "importantInfoBoard").transform;
        events.handIndicator = Ui<HandIndicator>(canvas, "handIndicator");
        foreach (var part in new[] { events.blackBackground, events.blackBgMask, events.uiBlock, events.infoBoard, events.importantInfoBoard, events.handIndicator.transform })
            part.gameObject.SetActive(false);
        // Its events: the coin tip, once, when a card is tapped without the coins for it (tutorials on).
        events.interactEvents.Add(new CoinTuto
        {
            id = "coinTuto",
            BeginDetectingRequirements = new RequirementNode<InteractEventInfo>[] { new RequireMaxEventFireTimes { maxFireTimes = 0 } },
            triggerEventRequirements = new RequirementNode<InteractEventInfo>[0],
        });
        // The camp's guide, once, for a player with tutorials on who has met the coin tip: on entering the camp, as
        // soon as no other tutorial runs, it plays the guide cutscene's timeline (its step waits for a click).
        object coinTip = new InteractEventId();
        typeof(InteractEventId).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(coinTip, "coinTuto");
        events.interactEvents.Add(new CampTimeLineEvent
        {
            id = "campGuide", cutsceneId = new CutsceneId { id = GuideCutscene },
            BeginDetectingRequirements = new RequirementNode<InteractEventInfo>[]
                { new RequireMaxEventFireTimes { maxFireTimes = 0 }, new RequireCertainEventFired { eventId = (InteractEventId)coinTip } },
            triggerEventRequirements = new RequirementNode<InteractEventInfo>[] { new RequireMaxEventCount { maxEventCount = 0 } },
        });

        // Then the questionnaire, once: its panel on the window with its button, the first questionnaire offered.
        events.interactEvents.Add(new ShowQuestionaryEvent
        {
            id = "questionnaire", detectingDelay = 1, uiPrefab = QuestionnairePrefab(),
            BeginDetectingRequirements = new RequirementNode<InteractEventInfo>[] { new RequireMaxEventFireTimes { maxFireTimes = 0 } },
            triggerEventRequirements = new RequirementNode<InteractEventInfo>[] { new RequireMaxEventCount { maxEventCount = 0 } },
        });
        return prefab;
    }

    /// <summary>The questionnaire panel: its button with a reward dot, a confirm panel (open the questionnaire, or
    /// close) and an answer-reward panel (claim) per questionnaire, its saved progress and the questionnaires'
    /// addresses (on the server's site). Its buttons call the panel as the inspector wires them.</summary>
    static GameObject QuestionnairePrefab()
    {
        var prefab = Engine.Prefab("UIQuestionnairePanel");
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<CanvasGroup>();
        var button = Btn(prefab, "QuestionnaireBtn");
        button.gameObject.SetActive(false);
        var dot = Ui(button.gameObject, "rewardRedDot", typeof(Image));
        dot.SetActive(false);
        var buttons = new Dictionary<string, Button>();
        UIPanel Panel(string name, params string[] names)
        {
            var panel = Ui(prefab, name);
            Label(panel, "Text", null);
            foreach (var b in names) buttons[b] = Btn(panel, b);
            return (UIPanel)Scenes.Add(panel, "UIPanel");
        }
        InstantlySaveLoadValue<int> Saved(string name) => new InstantlySaveLoadValue<int>(name, 0, SyncMode.Save, null);
        var site = Environment.GetEnvironmentVariable("BRARONIA_SERVER_URL") ?? "http://127.0.0.1/";
        var q = (UIQuestionnairePanel)Scenes.Add(prefab, "UIQuestionnairePanel", ("questionnaireBtn", button.transform), ("rewardRedDot", dot.transform),
            ("confirmPanel1", Panel("confirmPanel1", "QuestionnaireOpenBtn1", "QuestionnaireCloseBtn1")),
            ("confirmPanel2", Panel("confirmPanel2", "QuestionnaireOpenBtn2", "QuestionnaireCloseBtn2")),
            ("answerRewardPanel1", Panel("answerRewardPanel1", "QuestionnaireRewardBtn1")),
            ("answerRewardPanel2", Panel("answerRewardPanel2", "QuestionnaireRewardBtn2")),
            ("answeredIndex", Saved("questionnaireAnsweredIndex")), ("questionnaireUnlockIndex", Saved("questionnaireUnlockIndex")),
            ("gotRewardIndex", Saved("questionnaireGotRewardIndex")), ("seenQuestionnaireIndex", Saved("questionnaireSeenIndex")),
            ("orgQuestionnaireUrl1", site + "questionnaire/1"), ("orgQuestionnaireUrl2", site + "questionnaire/2"));
        UnityEventTools.AddPersistentListener(button.onClick, q.OnClickQuestionnaireBtn);
        UnityEventTools.AddIntPersistentListener(buttons["QuestionnaireOpenBtn1"].onClick, q.OpenQuestionnaireAsync, 1);
        UnityEventTools.AddIntPersistentListener(buttons["QuestionnaireOpenBtn2"].onClick, q.OpenQuestionnaireAsync, 2);
        UnityEventTools.AddBoolPersistentListener(buttons["QuestionnaireCloseBtn1"].onClick, q.SetConfirmPanel1Active, false);
        UnityEventTools.AddBoolPersistentListener(buttons["QuestionnaireCloseBtn2"].onClick, q.SetConfirmPanel2Active, false);
        UnityEventTools.AddPersistentListener(buttons["QuestionnaireRewardBtn1"].onClick, q.GetReward);
        UnityEventTools.AddPersistentListener(buttons["QuestionnaireRewardBtn2"].onClick, q.GetReward);
        return prefab;
    }

    /// <summary>The scene's InteractEventManager, under the main camera: its tree wakes before the window canvas
    /// whose WindowCanvasRegister takes the dialog panel from it.</summary>
    static void SceneEventManager() =>
        UnityEngine.Object.Instantiate(Engine.LoadAsset(EventManager, typeof(GameObject)), GameObject.Find("Main Camera").transform).name = "InteractEventManager";

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template)
    {
        // CutsceneManager: the letterbox bars its cinematic view slides in, and its cutscenes by id.
        var cutscenes = template("CutsceneManager").GetComponent<CutsceneManager>();
        var bars = Ui(template("CutsceneManager"), "CinematicCanvas", typeof(Canvas));
        cutscenes.UpperBound = Ui(bars, "UpperBound", typeof(Image)).GetComponent<RectTransform>();
        cutscenes.BottomBound = Ui(bars, "BottomBound", typeof(Image)).GetComponent<RectTransform>();
        cutscenes.CutsceneDict[GuideCutscene] = Cutscene(GuideCutscene, track => track.CreateClip<SkipByClick>().duration = 2); // the guide step: the timeline holds until the player clicks
        cutscenes.CutsceneDict[StoryCutscene] = StoryDirector();
        // The main task progress point's reward plays the story cutscene as it is claimed (then its diamonds).
        var point = template("TaskManager").GetComponent<TaskManager>().mainTaskProgress[0];
        point.rewards = point.rewards.Prepend(new PlayCutscene { id = new CutsceneId { id = StoryCutscene } }).ToArray();

        // AudioManager: its music and effect sources (its first and second child) and a blank clip for each sound.
        var audio = template("AudioManager");
        Ui(audio, "music", typeof(AudioSource)).GetComponent<AudioSource>().loop = true;
        Ui(audio, "sfx", typeof(AudioSource));
        var clips = audio.GetComponent<AudioManager>().defaultAudioClipDict;
        foreach (AudioManager.AudioType type in Enum.GetValues(typeof(AudioManager.AudioType)))
            if (type != AudioManager.AudioType.none)
                clips[type] = (AudioClip)Engine.Placeholder(typeof(AudioClip), type.ToString());
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window)
    {
        // The settings button on the camp's HUD: it opens the pause panel on its settings pages.
        Btn(window, "UISettingBtn").gameObject.AddComponent<UIPauseBtn>();
        SceneEventManager();
        LookAround(window);
        Music("SceneManagerCamp", "camp_music");
        // The questionnaire panel on the window (its button shows once the questionnaire event has unlocked one).
        var events = ((GameObject)Engine.LoadAsset(EventManager, typeof(GameObject))).GetComponent<InteractEventManager>();
        UnityEngine.Object.Instantiate(events.interactEvents.OfType<ShowQuestionaryEvent>().First().uiPrefab, window.transform).name = "UIQuestionnairePanel";

        // The feedback form with its button (the button opens the form; the form shows the player's id and version).
        var feedback = Ui(window, "FeedbackForm");
        var formGo = Ui(feedback, "Form");
        formGo.SetActive(false);
        var thumbnail = Ui(feedback, "thumbnail", typeof(Image)); // the screenshot's thumbnail (tap: full size)
        Btn(thumbnail, "thumbnailBtn");
        var button = Btn(window, "FeedbackBtn");
        var title = Ui<InputField>(formGo, "title");
        var controller = (FeedbackFormController)Scenes.Add(feedback, "FeedbackFormController", ("feedbackBtn", button.gameObject), ("form", formGo),
            ("userId", Ui<Text>(formGo, "userId")), ("thumbnailImage", thumbnail.GetComponent<Image>()),
            ("versionIdText", Ui<Text>(formGo, "version")), ("inputField", title));
        var form = feedback.AddComponent<EasyFeedback.FeedbackForm>();
        form.Form = formGo;
        title.onValueChanged.AddListener(text => form.CurrentReport.Title = text); // the title field is the report's title
        button.onClick.AddListener(form.Show);
        var submit = Btn(formGo, "FeedbackSubmitBtn"); // it signs the title with the player's id, then submits
        submit.onClick.AddListener(controller.AttachUidToTitle);
        submit.onClick.AddListener(form.Submit);
        Btn(formGo, "FeedbackCloseBtn").onClick.AddListener(form.Hide);
    }

    /// <summary>
    /// The panel that clears the window canvas for a cutscene, and the free camera panel on the world canvas (WorldCanvasRegister hands it to UIManager; a cutscene hides it and
    /// gives the camera back to it), where the scene has none yet: shown, with its look-around camera.
    /// </summary>
    static void LookAround(GameObject window)
    {
        // The panel that clears the window for a cutscene (an indie panel: showing it puts the others away).
        var register = window.GetComponent<WindowCanvasRegister>();
        var clear = typeof(WindowCanvasRegister).GetField("UIClearUIPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        if (register && !(UIPanel)clear.GetValue(register))
            clear.SetValue(register, Scenes.Add(Ui(window, "UIClearUIPanel"), "UIPanel", ("bIndie", true)));
        var world = GameObject.Find("UIWorldCanvas_UI");
        if (world.GetComponentInChildren<UILookAroundPanel>(true)) return;
        var panel = Ui(world, "UILookAroundPanel");
        Scenes.Add(Ui(panel, "VCam_LookAround"), "Cinemachine.CinemachineVirtualCamera");
        Scenes.Add(panel, "UILookAroundPanel", ("bActive", true));
    }

    /// <summary>What the battle scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Battle(GameObject window)
    {
        SceneEventManager();
        LookAround(window);
        Music("SceneManagerTowerDefense", "battle_music");
    }

    /// <summary>The scene manager's audio: the scene's music (a blank clip), which it plays when it starts.</summary>
    static void Music(string sceneManager, string clip) =>
        Scenes.Add(GameObject.Find(sceneManager), "AudioComponent", ("audioConfigs", new List<AudioConfig>
            { new AudioConfig { audioType = AudioManager.AudioType.st_music, clip = (AudioClip)Engine.Placeholder(typeof(AudioClip), clip) } }));
}
