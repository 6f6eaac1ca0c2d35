using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game as the host starts it, booted once per test run for every "Game ..." collection (AssetsLoader hands over
/// to the patch manager once per process, as in a Unity player): Program.Start against the server stand-in, frames to
/// the camp. Tests go on from there with the player's presses and assert on the game's state. The collections run
/// one after another in the order of their names (tests/AssemblyInfo.cs), after the tests that build small worlds.
/// </summary>
public class Game
{
    static BraroNiaServer.Server s_Server;
    static readonly List<string> s_Errors = new List<string>();
    static readonly Stopwatch s_Clock = new Stopwatch();
    static int s_Frame;

    public BraroNiaServer.Server Server => s_Server;
    /// <summary>Every error, exception or assert logged since the boot (message and stack).</summary>
    public List<string> Errors => s_Errors;

    public Game()
    {
        if (s_Server != null) return;
        s_Server = new BraroNiaServer.Server();
        s_Clock.Start();
        Engine.Reset();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) s_Errors.Add(message + "\n" + stack);
        };
        // Tests of other collections may have left assets (another prop table) in AssetsLoader's and PropManager's
        // static caches: cleared, as a fresh player process starts with none.
        ShippedPropTable.Use();
        // A fresh device: its own persistent data folder (no saves or prefs left by the other collections' tests).
        var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent-game-" + Environment.ProcessId);
        if (System.IO.Directory.Exists(folder)) System.IO.Directory.Delete(folder, true);
        System.IO.Directory.CreateDirectory(folder);
        typeof(Application).GetField("s_PersistentDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, folder);
        PlayerPrefs.DeleteAll();
        SaveEx.Logout();
        Program.Start(s_Server);
        Until(Scenes.CampReady, 1500);
        MarketFilled();
    }

    /// <summary>Frames at Unity's pace, as the host runs them (the entrance's player part included).</summary>
    public void Step(int frames = 1)
    {
        for (var i = 0; i < frames; i++) Program.Frame(s_Frame++, s_Clock);
    }

    /// <summary>Steps until done holds or maxFrames have run; answers done().</summary>
    public bool Until(Func<bool> done, int maxFrames = 600)
    {
        for (var i = 0; i < maxFrames && !done(); i++) Step();
        return done();
    }

    /// <summary>
    /// The camp's market has its charge cards in, as a player finds them: the store's SKU and order answers (late under
    /// load: answered once the camp was left, the market fills its cards in the next scene and throws).
    /// </summary>
    void MarketFilled() => Until(() => UIManager.Instance.UIMarketPanel?.scrollListTsfTsf1.childCount > 1, 600);

    /// <summary>Back in the camp: from a battle by the pause button and the pause panel's "give up".</summary>
    public void ToCamp()
    {
        if (Scenes.CampReady()) { MarketFilled(); return; }
        if (BattleTests.DealShows() && !Scenes.BattleReady()) BattleTests.TakeDeal(this); // a battle's deal, taken first
        if (UnityEngine.Object.FindObjectOfType<UIInteractiveWindowPanel>() is { bActive: true }) { PlayerController.Instance.Interact(); Step(30); } // a window a tap opened, closed by a tap beside it
        // a battle over (its pause button may still show): its rewards pop-up closed, back to town by its next-level
        // panel's button (a give-up would leave the level's end to open that panel as the camp loads)
        if (UIManager.Instance is { } ui && GameManager.Instance?.SceneManager_TD is { bGameOver: true })
        {
            Until(() => { if (ui.UIItemDisplayPanel.bActive) ui.UIItemDisplayPanel.ClosePanel(); return ui.UINextLevelPanel.bActive; }, 1500);
            ui.UINextLevelPanel.backTownBtn.GetComponent<Button>().onClick.Invoke();
        }
        else if (GameObject.Find("giveupBtn") || Press("UIPauseBtn"))
        {
            Press("giveupBtn");
            Step(10);
            if (UnityEngine.Object.FindObjectOfType<DialogView>()) Press("ConfirmBtn"); // an infinity run's give-up asks first
        }
        else if (HomeBaseController.Instance) HomeBaseController.Instance.BackTown(true);
        Assert.True(Until(Scenes.CampReady, 1500), "back in the camp\n" + string.Join("\n", s_Errors.TakeLast(2)));
        MarketFilled();
    }

    /// <summary>In a fresh battle of encounter 1 (the first plain one), chosen on the camp's mission panel, its deal taken with the
    /// first team's three cards (left and entered again, as a player may, when its deal never offered one).</summary>
    public void ToBattle()
    {
        for (var tries = 0; tries == 0 || tries < 8 && !Scenes.FirstTeamCards.All(id => BuildManager.Instance.InHandCards.Any(c => c.id == id)); tries++)
        {
            ToCamp();
            Scenes.ChooseFirstMission();
            BattleTests.TakeDeal(this, Scenes.FirstTeamCards);
        }
    }

    /// <summary>The object named name, active or not.</summary>
    public GameObject Find(string name) =>
        UnityEngine.Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    /// <summary>Clicks the active button named name, as a tap would; false when no such button shows.</summary>
    public bool Press(string name)
    {
        var go = GameObject.Find(name);
        if (go == null || !go.activeInHierarchy || go.GetComponent<Button>() is not { } button || !button.interactable) return false;
        button.onClick.Invoke();
        return true;
    }

    /// <summary>Asserts that nothing was logged as an error since the mark, then moves the mark.</summary>
    public void NoNewErrors()
    {
        var fresh = Errors.Skip(_seen).ToList();
        _seen = Errors.Count;
        Assert.True(fresh.Count == 0, string.Join("\n", fresh));
    }

    int _seen;
}

// The booted game's collections, one an area, in the order they run (each test class names its area's).
[CollectionDefinition("Game 1 start")] public class GameStart : ICollectionFixture<Game> { }
[CollectionDefinition("Game 2 camp")] public class GameCamp : ICollectionFixture<Game> { }
[CollectionDefinition("Game 3 items")] public class GameItems : ICollectionFixture<Game> { }
[CollectionDefinition("Game 4 battle")] public class GameBattle : ICollectionFixture<Game> { }
[CollectionDefinition("Game 5 battle skills")] public class GameBattleSkills : ICollectionFixture<Game> { }
[CollectionDefinition("Game 6 battle HUD")] public class GameBattleHud : ICollectionFixture<Game> { }
[CollectionDefinition("Game 7 events")] public class GameEvents : ICollectionFixture<Game> { }
[CollectionDefinition("Game 8 accounts")] public class GameAccounts : ICollectionFixture<Game> { }
[CollectionDefinition("Game")] public class GameCollection : ICollectionFixture<Game> { }
