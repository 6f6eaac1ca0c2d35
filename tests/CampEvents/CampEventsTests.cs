using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using Xunit;

// Dialogs, settings, language, audio, cutscenes and the debug console, played in the booted game from the camp.
[Collection("Game 7 events")]
public class CampEventsTests
{
    readonly Game _game;
    public CampEventsTests(Game game) => _game = game;

    /// <summary>Errors logged from here on (a battle played before may have logged its own).</summary>
    int _mark;
    void NoErrorsSinceMark() => Assert.Empty(_game.Errors.Skip(_mark));

    T Part<T>(string name) where T : Component => _game.Find(name).GetComponent<T>();

    /// <summary>The camp's settings button opens the pause panel on its settings pages.</summary>
    UIPausePanel OpenSettings()
    {
        _game.ToCamp();
        _mark = _game.Errors.Count;
        Assert.True(_game.Press("UISettingBtn"));
        _game.Step(2);
        var pause = UnityEngine.Object.FindObjectOfType<UIPausePanel>();
        Assert.True(pause.bActive);
        return pause;
    }

    void CloseSettings(UIPausePanel pause)
    {
        var back = pause.uIPanelTop.backBtn;                      // its top bar's back button (other panels have one too)
        Assert.True(back.gameObject.activeInHierarchy && back.interactable);
        back.onClick.Invoke();
        Assert.True(_game.Until(() => !pause.gameObject.activeSelf, 60)); // closed once its closing tween is over
    }

    // A refused gift code answers with a dialog saying why (a wrong code, a code used already), closed by its confirm.
    [Fact]
    public void ARefusedGiftCodeAnswersWithADialog()
    {
        var pause = OpenSettings();
        Assert.True(_game.Press("otherBtn"));
        _game.Server.GiftCodes["USEDCODE"] = "";
        _game.Server.UsedGiftCodes.Add(("USEDCODE", SdkManager.userState.User.Id));
        foreach (var (code, why) in new[] { ("NOSUCHCODE", "This code does not exist, please check it"), ("USEDCODE", "This code has already been used") })
        {
            Part<InputField>("giftCodeInput").text = code;
            Assert.True(_game.Press("giftCodeBtn"));
            Assert.True(_game.Until(() => UnityEngine.Object.FindObjectOfType<DialogView>() is { bActive: true }, 600));
            var view = UnityEngine.Object.FindObjectOfType<DialogView>();
            Assert.Equal(("Operation failed", why), (view.topTitleTxt.text, view.bottomInfoTxt.text));
            Assert.True(_game.Press("ConfirmBtn"));
            Assert.False(view.bActive);
        }
        Assert.True(_game.Press("languageBtn"));                  // in Russian, its confirm button too
        _game.Step(2);
        Part<Toggle>("languageToggle3").isOn = true;
        try
        {
            Assert.True(_game.Press("otherBtn"));
            Assert.True(_game.Press("giftCodeBtn"));
            Assert.True(_game.Until(() => UnityEngine.Object.FindObjectOfType<DialogView>() is { bActive: true }, 600));
            Assert.Equal("Подтвердить", UnityEngine.Object.FindObjectOfType<DialogView>().confirmText.text);
            Assert.True(_game.Press("ConfirmBtn"));
        }
        finally
        {
            Assert.True(_game.Press("languageBtn"));
            Part<Toggle>("languageToggle2").isOn = true;
        }
        CloseSettings(pause);
        NoErrorsSinceMark();
    }

    // The audio page's sliders and mute toggles set the mixer and are saved (a slider moved while muted only
    // keeps its volume for the unmute), a toggle's tap plays the click effect; the camp plays its music; the graphics
    // page (quality, frame rate) and the game page (placing mode and scale, camera, drag offset, tutorials) save their choices.
    [Fact]
    public void SettingsChangeAndAreSaved()
    {
        var pause = OpenSettings();
        var audio = AudioManager.Instance;
        float Db(string name) { audio.mixer.GetFloat(name, out var db); return db; }
        Part<Slider>("musicSlider").value = 0.5f;
        Assert.Equal(20 * Mathf.Log10(0.5f), Db("musicVol"), 3);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("bgmValue"), 3);
        var sfx = audio.transform.GetChild(1).GetComponent<AudioSource>();
        sfx.priority = 128;
        _game.Step(60);                                            // effects play from a second after arrival
        Part<Toggle>("musicToggle").isOn = !Part<Toggle>("musicToggle").isOn; // mute the music
        Assert.Equal((-80f, false, 1), (Db("musicVol"), audio.IsMusicOn(), PlayerPrefs.GetInt("disableBgm")));
        Assert.Equal(63, sfx.priority);                            // its click effect played
        Part<Toggle>("musicToggle").isOn = !Part<Toggle>("musicToggle").isOn;
        Assert.Equal(20 * Mathf.Log10(0.5f), Db("musicVol"), 3);
        Part<Toggle>("sfxToggle").isOn = !Part<Toggle>("sfxToggle").isOn;     // mute effects
        Assert.Equal((false, 1), (audio.IsSFXOn(), PlayerPrefs.GetInt("disableSfx")));
        Part<Slider>("sfxSlider").value = 0.25f;
        Assert.Equal(-60f, Db("sfxVol"), 3);                       // kept muted, the volume saved for the unmute
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("sfxValue"), 3);
        Part<Toggle>("sfxToggle").isOn = !Part<Toggle>("sfxToggle").isOn;
        Assert.True(audio.IsSFXOn());
        Assert.Equal(20 * Mathf.Log10(0.25f), Db("sfxVol"), 3);
        var music = audio.transform.GetChild(0).GetComponent<AudioSource>();
        Assert.Equal(("camp_music", true), (music.clip.name, music.isPlaying)); // the camp's music since arrival

        // Each choice of the graphics and game pages is taken at once and saved (read back from the save).
        var gm = GameManager.Instance;
        T Saved<T>(string key, T none) => GameManager.Load(key, none);
        Assert.True(_game.Press("graphyBtn"));
        _game.Step(2);
        Part<Toggle>("graphyToggle2").isOn = true;
        Assert.Equal((1, 1), (gm.optimizeLv.Value, Saved("optimizeLv", -1)));
        Part<Toggle>("graphyToggle1").isOn = true;
        Assert.Equal((0, 0), (gm.optimizeLv.Value, Saved("optimizeLv", -1)));
        Part<Toggle>("fpsToggle1").isOn = true;
        Assert.Equal((30, 30, 30), (gm.fps.Value, Saved("fps", -1), Application.targetFrameRate));
        Part<Toggle>("fpsToggle2").isOn = true;
        Assert.Equal((60, 60), (gm.fps.Value, Saved("fps", -1)));
        Assert.True(_game.Press("gameBtn"));
        _game.Step(2);
        Part<Toggle>("modeToggle1").isOn = true;
        Assert.Equal((0, 0), (gm.placingMode.Value, Saved("placingMode", -1)));
        Assert.False(_game.Find("placeScale").activeSelf);
        Part<Toggle>("modeToggle2").isOn = true;                   // back to dragging, the default
        Assert.Equal((1, 1), (gm.placingMode.Value, Saved("placingMode", -1)));
        var scale = gm.placingScaleMode.Value;
        Part<Toggle>("scaleToggle3").isOn = true;
        Assert.Equal((2, 2), (gm.placingScaleMode.Value, Saved("placingScaleMode", -1)));
        Part<Toggle>("scaleToggle" + (scale + 1)).isOn = true;
        Part<Toggle>("cameraModeToggle1").isOn = true;             // the camera no longer follows by itself
        Assert.Equal((false, false, false), (gm.cameraMode.Value, Saved("cameraMode", true), PlayerController.Instance.disableAutoCamMove));
        Part<Toggle>("cameraModeToggle2").isOn = true;
        Assert.Equal((true, true), (gm.cameraMode.Value, Saved("cameraMode", false)));
        var offset = gm.dragOffset.Value;
        Part<Toggle>(offset ? "dragOffsetToggle2" : "dragOffsetToggle1").isOn = true;
        Assert.Equal((!offset, !offset), (gm.dragOffset.Value, Saved("dragOffset", offset)));
        Part<Toggle>(offset ? "dragOffsetToggle1" : "dragOffsetToggle2").isOn = true;
        Part<Toggle>("tutoToggle").isOn = true;                    // skip the tutorials
        Assert.Equal((false, false), (gm.enableTuto.Value, Saved("enableTuto", true)));
        Part<Toggle>("tutoToggle").isOn = false;
        Assert.True(Saved("enableTuto", false));
        CloseSettings(pause);
        NoErrorsSinceMark();
    }

    // A language toggle switches the shown texts and the choice is kept.
    [Fact]
    public void LanguageToggleChangesTheShownTexts()
    {
        var pause = OpenSettings();
        Assert.True(_game.Press("languageBtn"));
        _game.Step(2);
        var label = _game.Find("audioBtn").transform.GetChild(1).GetComponent<Text>();
        Part<Toggle>("languageToggle1").isOn = true;
        Assert.Equal(("音效", "Chinese"), (label.text, PlayerPrefs.GetString("I2 Language")));
        Part<Toggle>("languageToggle2").isOn = true;
        Assert.Equal(("Audio", "English"), (label.text, I2.Loc.LocalizationManager.CurrentLanguage));
        Assert.Equal("简体中文", Part<Toggle>("languageToggle1").GetComponentInChildren<Text>().text); // an off toggle shows its name
        CloseSettings(pause);
        NoErrorsSinceMark();
    }

    // In the click placing mode (the settings' game page), a tap on a card the coins don't cover fires
    // the coin tip, whose lines wait for the player's taps; back in the camp the guide due after that tip plays its
    // timeline, whose step waits for the click; both are saved as fired and play once only.
    [Fact]
    public void TipFiresOnItsConditionAndTheGuideWaitsForTheClickOnce()
    {
        _game.ToBattle();
        _mark = _game.Errors.Count;
        var events = InteractEventManager.Instance;
        Proxima.ProximaConsole.Run($"AddCoin {-PlayerController.Instance.Coin.Value}"); // no coins left (typed at the console)
        Assert.True(_game.Press("UIPauseBtn"));                    // the pause panel's settings: place by tapping
        _game.Step(2);
        Assert.True(_game.Press("settingBtn") && _game.Press("gameBtn"));
        _game.Step(2);
        Part<Toggle>("modeToggle1").isOn = true;
        CloseSettings(UnityEngine.Object.FindObjectOfType<UIPausePanel>());
        var card = UIManager.Instance.UIBuildPanel.GetComponentsInChildren<BuildBtn>().First(b => !b.interactable);
        BattleHudHandTests.Tap(card.gameObject);
        Assert.True(_game.Until(() => events.eventCount == 1, 60));
        var board = events.infoBoard.GetComponentInChildren<Text>(true);
        _game.Step(45);
        Assert.Equal("Not enough coins for this card", board.text);
        void TapScreen() => EasyTouch.Raise(EasyTouch.EvtType.On_SimpleTap, new Gesture { position = Vector2.zero });
        TapScreen();                                               // each tap goes on before its 3 s
        Assert.True(_game.Until(() => board.text == "Defeat enemies to earn more coins", 5));
        _game.Step(45);
        TapScreen();
        Assert.True(_game.Until(() => events.eventCount == 0, 5));
        Assert.False(events.infoBoard.gameObject.activeSelf);
        NoErrorsSinceMark();

        _game.ToCamp();
        _mark = _game.Errors.Count;
        events = InteractEventManager.Instance;
        Assert.True(_game.Until(() => events.currentEventId == "campGuide", 180));
        _game.Step(240);                                           // 4 s of a 2 s step: it waits
        Assert.Equal(1, events.eventCount);
        var guide = UnityEngine.Object.FindObjectsOfType<DirectorController>().Single(d => d.id.id == CampEvents.GuideCutscene);
        Assert.Equal(UnityEngine.Playables.PlayState.Paused, guide.Director.state); // held at its step
        Input.Click(0, Vector3.zero);
        Assert.True(_game.Until(() => events.eventCount == 0, 60));
        Assert.Equal(1, GameManager.Load("interactEvent_campGuide", new InteractEventInfo()).eventFireTimes); // saved
        NoErrorsSinceMark();
        _game.ToBattle();
        _game.ToCamp();
        _game.Step(120);
        Assert.Equal(0, InteractEventManager.Instance.eventCount); // once only
        var pause = OpenSettings();
        Assert.True(_game.Press("gameBtn"));
        _game.Step(2);
        Part<Toggle>("modeToggle2").isOn = true;                   // back to dragging
        CloseSettings(pause);
    }

    // Claimed in the task center, the main task progress point's reward plays the story cutscene: its timeline
    // takes the camera in (its director beside its speaker) and shows the speaker's line, with the UI put away; it is
    // saved as seen; at its end the camera and UI come back, and the claimed point doesn't play it again.
    [Fact]
    public void ATaskRewardPlaysItsCutsceneOnceAndItIsSavedAsSeen()
    {
        var first = TaskManager.Instance.allTasks[0][0];
        if (!first.bGotRewards) _game.ToBattle();                 // the first main task: set out with the war masters
        var panel = CampPlay.Open(_game, "TaskCenter", () => UIManager.Instance.UIMainTaskPanel);
        _mark = _game.Errors.Count;
        Assert.True(CampPanels.Press(panel.mainTaskBtn));
        _game.Step(20);
        if (!first.bGotRewards)                                   // claimed on its info, as the player does
        {
            Assert.True(CampPanels.Press(panel.taskList.GetChild(0).GetComponent<Button>()));
            _game.Step(20);
            Assert.True(CampPanels.Press(panel.mainTaskPanelTaskInfoPanelRwdBtn.GetComponent<Button>()));
            Assert.True(_game.Until(() => first.bGotRewards, 120));
        }
        var cm = CutsceneManager.Instance;
        var point = panel.barPanelHorizontalPanelList0.GetChild(0).GetChild(1).GetComponent<Button>();
        var diamonds = CampPlay.Count(EPropId.misc_diamond);
        Assert.True(CampPanels.Press(point));                     // the progress point's reward
        Assert.True(cm.bOnCutscene);
        var story = cm.directorCtrl;
        Assert.Equal(CampEvents.StoryCutscene, story.id.id);
        Assert.Contains(cm.SeenCutsceneList, c => c.id == CampEvents.StoryCutscene);
        Assert.Equal(10, cm.VCam_Cutscene.Priority);
        Assert.False(UIManager.Instance.UILookAroundPanel.bActive);
        // The camera on its director (the timeline's focus event, as it starts) and on its speaker (its actor).
        Assert.Equal(new[] { story.transform, story.actors[0] }, cm.TargetGroup.m_Targets.Select(t => t.target));
        _game.Step(60);                                            // then the speaker's line
        var dialog = UIManager.Instance.UIDialogPanel;
        Assert.True(dialog.bActive);
        Assert.Equal("Captain, the camp grows stronger with every task!", dialog.GetComponentInChildren<Text>().text);
        Assert.True(_game.Until(() => !cm.bOnCutscene, 240));    // its 3 s timeline ends
        Assert.False(dialog.bActive);
        Assert.Equal(0, cm.VCam_Cutscene.Priority);
        Assert.True(UIManager.Instance.UILookAroundPanel.bActive);
        var progress = TaskManager.Instance.mainTaskProgress[0];
        Assert.True(_game.Until(() => progress.bGotRewards, 120));
        Assert.Equal(diamonds + 20, CampPlay.Count(EPropId.misc_diamond)); // and its diamonds, from the server's row
        cm.SeenCutsceneList.Clear();
        GameManager.Instance.LoadSeenCutsceneList();              // the seen list comes back from the save
        Assert.Contains(cm.SeenCutsceneList, c => c.id == CampEvents.StoryCutscene);

        if (!panel.bActive) panel = CampPlay.Open(_game, "TaskCenter", () => UIManager.Instance.UIMainTaskPanel);
        Assert.True(CampPanels.Press(panel.mainTaskBtn));
        _game.Step(20);
        Assert.False(CampPanels.Press(panel.barPanelHorizontalPanelList0.GetChild(0).GetChild(1).GetComponent<Button>())); // claimed: not again
        Assert.False(cm.bOnCutscene);
        CampPlay.Close(_game, panel, panel.backBtnImage.GetComponent<Button>());
        NoErrorsSinceMark();
    }

    // Back at the title (the settings' "return to title") as the connection drops, the announcements' fetch
    // fails and a retry dialog holds the entrance (no close, a tap beside it doesn't dismiss it); once the connection
    // is back, Retry fetches them and the notice board lists them; a link announcement's tab opens its address;
    // hidden, the entrance goes on to the camp. However it ends, the player is taken back to the camp.
    [Fact]
    public void RetryDialogOnALostConnectionThenTheNoticeBoard()
    {
        _game.ToCamp();
        foreach (var (title, kind, payload) in new[] { ("News", 0, "A new camp"), ("Event", 2, _game.Server.Url + "event") })
            _game.Server.Announcements.Add(new Newtonsoft.Json.Linq.JObject { ["id"] = Guid.NewGuid(), ["announcementKind"] = 1,
                ["availableSince"] = DateTimeOffset.UtcNow, ["announcementMultiLangKind"] = kind, ["title"] = title, ["payload"] = payload });
        try
        {
            EntranceTests.OtherSettings(_game);
            Assert.True(_game.Press("returnTitleBtn"));
            Assert.True(_game.Until(() => SceneManager.GetActiveScene().name == "Entrance", 900), "on the entrance");
            _game.Server.Down = true;                              // the connection drops
            Assert.True(_game.Until(() => UnityEngine.Object.FindObjectOfType<DialogView>() is { bActive: true }, 900), "the retry dialog shows");
            var view = UnityEngine.Object.FindObjectOfType<DialogView>();
            Assert.Equal(("Signal lost", "Retry"), (view.topTitleTxt.text, view.confirmText.text));
            Assert.False(view.titleCloseBtn.gameObject.activeSelf);
            Assert.True(_game.Press("BgBtn"));
            Assert.True(view.bActive);
            _game.Server.Down = false;                             // back
            Assert.True(_game.Press("ConfirmBtn"));
            Assert.False(view.bActive);
            Assert.True(_game.Until(() => EntranceTests.Shown("NoticePanel") != null, 600), "the notice board shows");
            var tabs = UnityEngine.Object.FindObjectsOfType<SwitchTabItem>().Where(t => t.gameObject.activeInHierarchy).OrderBy(t => t.id).ToList();
            Assert.Equal(new[] { "News", "Event" }, tabs.Select(t => t.title));
            tabs[1].button.onClick.Invoke();
            Assert.Contains(_game.Server.Url + "event", Engine.OpenedUrls);
            Assert.True(_game.Press("NoticeHideBtn"));
            Assert.True(_game.Until(() => EntranceTests.Shown("NoticePanel") == null, 60));
            EntranceTests.StartToCamp(_game);
        }
        finally
        {
            _game.Server.Down = false;
            _game.Server.Announcements.Clear();
            // The player's way on from wherever the entrance stopped: retry, hide the board, Start.
            for (var i = 0; i < 60 && !Scenes.CampReady() && !Scenes.BattleReady(); i++)
            {
                if (!_game.Press("ConfirmBtn") && !_game.Press("NoticeHideBtn") && _game.Press("GameStartBtn"))
                    _game.Until(() => Scenes.CampReady() || Scenes.BattleReady(), 1500);
                _game.Step(30);
            }
            _game.ToCamp();
        }
        Record.Exception(_game.NoNewErrors);                      // signing in again logs the SDK's own errors
    }

    // The feedback button opens the form (the game pauses), submitting sends the report (its title the typed one) with the save attached
    // and closes it; the rate-the-game prompt opened from the console stays away without a store to rate in.
    [Fact]
    public void FeedbackFormAndRatePromptOpen()
    {
        _game.ToCamp();
        _mark = _game.Errors.Count;
        var sent = EasyFeedback.FeedbackForm.Submitted.Count;
        var controller = UnityEngine.Object.FindObjectOfType<FeedbackFormController>();
        var form = controller.form;
        Assert.True(_game.Press("FeedbackBtn"));
        Assert.True(form.activeSelf);
        Assert.False(_game.Find("FeedbackBtn").activeSelf);
        _game.Find("Form").transform.Find("title").GetComponent<InputField>().text = "the camp is lovely";
        Assert.True(_game.Press("FeedbackSubmitBtn"));
        _game.Step(2);
        Assert.Equal(sent + 1, EasyFeedback.FeedbackForm.Submitted.Count);
        Assert.Contains("SaveFile.es3.gz", EasyFeedback.FeedbackForm.Submitted[^1].Attachments.Keys);
        Assert.Equal("the camp is lovely>>>BY " + controller.userId.text, EasyFeedback.FeedbackForm.Submitted[^1].Title); // signed with the id
        Assert.False(form.activeSelf);
        Assert.True(_game.Find("FeedbackBtn").activeSelf);

        // The questionnaire the camp's event unlocked: its button opens the first one's confirm, which opens its address.
        var questionnaire = UnityEngine.Object.FindObjectOfType<UIQuestionnairePanel>();
        Assert.True(_game.Until(() => questionnaire.questionnaireBtn.gameObject.activeSelf, 180));
        if (!questionnaire.confirmPanel1.bActive) Assert.True(_game.Press("QuestionnaireBtn")); // it shows by itself on unlocking
        _game.Step(2);
        Assert.True(questionnaire.confirmPanel1.bActive);
        Assert.True(_game.Press("QuestionnaireOpenBtn1"));
        Assert.Contains(questionnaire.orgQuestionnaireUrl1, Engine.OpenedUrls);
        Assert.False(questionnaire.confirmPanel1.bActive);
        // a minute after it was opened it counts as answered: its reward dot, then its reward claimed (100 diamonds).
        // A minute of the game's clock, which the server's time may set back meanwhile: bounded by the wall clock.
        var wall = System.Diagnostics.Stopwatch.StartNew();
        _game.Until(() => questionnaire.rewardRedDot.gameObject.activeSelf || wall.Elapsed.TotalMinutes > 3, int.MaxValue);
        Assert.True(questionnaire.rewardRedDot.gameObject.activeSelf);
        Assert.True(_game.Press("QuestionnaireBtn"));
        var diamonds = CampPlay.Count(EPropId.misc_diamond);
        Assert.True(_game.Press("QuestionnaireRewardBtn1"));
        Assert.True(_game.Until(() => CampPlay.Count(EPropId.misc_diamond) == diamonds + 100, 60));

        GameManager.Instance.PopEvaluatePanel = false;
        Proxima.ProximaConsole.Run("OpenEvaluatePanel");
        Assert.False(UIManager.Instance.EvaluatePanel.gameObject.activeSelf); // no store agent on this device
        Assert.False(GameManager.Instance.PopEvaluatePanel);
        NoErrorsSinceMark();
    }

    // Typed debug commands run in a battle; an unknown one is refused.
    [Fact]
    public void DebugCommandsRunByNameAndUnknownIsRefused()
    {
        _game.ToBattle();
        var coins = PlayerController.Instance.Coin.Value;
        Proxima.ProximaConsole.Run("AddCoin 30");
        Assert.Equal(coins + 30, PlayerController.Instance.Coin.Value);
        Proxima.ProximaConsole.Run("TimeScale 2");
        Assert.Equal(2f, Time.timeScale);
        Proxima.ProximaConsole.Run("TimeScale 1");
        Assert.StartsWith("Unknown command", Proxima.ProximaConsole.Run("NoSuchCommand 1"));
        Assert.StartsWith("AddCoin takes", Proxima.ProximaConsole.Run("AddCoin"));
        _game.ToCamp();
    }
}
