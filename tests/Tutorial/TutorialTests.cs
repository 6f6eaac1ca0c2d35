using System;
using System.Collections.Generic;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A player through the tutorial battle (SceneManagerTutorial): each prompt (the assistant's line, the info board's text,
/// a card shop) done 40 frames after it shows: a line or a "tap" board clicked, the card and the skill held for their
/// detail, the card dragged onto the land and the skill onto a warrior, a shop's stone artillery taken, the next-wave
/// button (the view dragged to it), the marked road blocks held in remove mode, the speed button; past the tutorial the
/// cards built as the coins allow.
/// </summary>
static class TutorialPlay
{
    static string Term(int i) => I2.Loc.LocalizationManager.GetTermTranslation($"Tutorial/encounter0/{i}");

    /// <summary>The tutorial text showing (its term's number; -1 none, -2 a card shop's offers).</summary>
    internal static int Prompt()
    {
        var dialog = UIManager.Instance.UIDialogPanel;
        var board = InteractEventManager.Instance.infoBoard;
        var text = dialog.gameObject.activeInHierarchy ? dialog.GetComponentInChildren<Text>().text
            : board.gameObject.activeInHierarchy ? board.GetComponentInChildren<Text>().text : null;
        return UIManager.Instance.UIMajorShopPanel.gameObject.activeSelf && text == null ? -2 : Enumerable.Range(0, 37).FirstOrDefault(i => Term(i) == text, -1);
    }

    /// <summary>Plays until done holds; seen gets each text shown. False when done never held.</summary>
    internal static bool Play(Game game, Func<bool> done, List<int> seen = null, bool build = true)
    {
        object last = null;
        for (int f = 0, shown = 0; f < 60 * 240 && !done(); f++, game.Step())
        {
            var prompt = Prompt();
            var shop = UIManager.Instance.UIMajorShopPanel.transform.GetChild(2).Cast<Transform>().Where(o => o.gameObject.activeSelf && Pick(o).interactable).ToList();
            var now = (prompt, BuildManager.Instance.certainBdToRmv, shop.Count);
            if (!now.Equals(last)) { (last, shown) = (now, 0); if (prompt >= 0) seen?.Add(prompt); }
            if (++shown == 40) Do(game, prompt, shop, build, ref last);
        }
        return done();
    }

    static Button Pick(Transform offer) => offer.GetChild(8).GetComponent<Button>();

    static void Do(Game game, int prompt, List<Transform> shop, bool build, ref object last)
    {
        var (bm, ui) = (BuildManager.Instance, UIManager.Instance);
        var cards = UnityEngine.Object.FindObjectsOfType<BuildBtn>().Where(b => b.interactable && b.gameObject.activeInHierarchy).OrderBy(b => b.id != EPropId.bd_stoneArtillery_i);
        switch (prompt)
        {
            case 9 when build: case -1 when build && WaveManager.Instance.WaveCount >= 2 && cards.Any():
                var at = new[] { new Vector3(10.5f, 2), new Vector3(12.5f, 2), new Vector3(13.5f, -1), new Vector3(16.5f, 2), new Vector3(9.5f, -1) }.First(p => LandManager.Instance.IsAvailLandPos(p));
                DragCard(game, cards.First(), at);
                last = null; // the next card once this one is built
                break;
            case 3: case 9: case 10: case 13: break;
            case 8: Hold(game, ui.UIBuildPanel.content.GetChild(0).gameObject); break;
            case 16: Hold(game, ui.UISkillPanel.GetComponentInChildren<SkillBtn>().gameObject); break;
            case 17: DragSkill(game, bm.PlacedBuildingsList.First(b => b.id == BattleLevel.Barracks).GetComponent<CraftBarrack>().containServants[0].transform.position); break;
            case 19: ui.UIRewardPanel.transform.GetChild(0).GetComponent<Button>().onClick.Invoke(); break;
            case 24:
                var next = UnityEngine.Object.FindObjectsOfType<NextWaveBtn>().First(b => b.gameObject.activeInHierarchy);
                View(game, next.transform.position);
                BattleHudTest.Tap(next.gameObject);
                break;
            case 26: case 28: BattleHudTest.Tap(game.Find("BuildRemoveBtn")); break;
            case 27:
                var marked = bm.certainBdToRmv.GetComponent<Building>();
                Hold(game, marked.transform.position, () => !bm.PlacedBuildingsList.Contains(marked));
                break;
            case 31: BattleHudTest.Tap(game.Find("SpeedUpBtn")); Input.Click(0, Vector3.zero); break;
            case -2 when shop.Count > 1: Pick(shop.OrderBy(o => o.GetComponentInChildren<BuildPrepBtn>().id != EPropId.bd_stoneArtillery_i).First()).onClick.Invoke(); break;
            case -1: break;
            default: Input.Click(0, Vector3.zero); break;
        }
    }

    static void Touch(EasyTouch.EvtType evt, Vector2 screen, GameObject ui = null, Vector2 swipe = default) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = screen, startPosition = screen, swipeVector = swipe, pickedUIElement = ui });

    static Vector2 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    /// <summary>A finger held on the control (its detail shows after half a second) and lifted.</summary>
    static void Hold(Game game, GameObject ui)
    {
        Touch(EasyTouch.EvtType.On_TouchStart, default, ui);
        for (var i = 0; i < 45; i++, game.Step()) Touch(EasyTouch.EvtType.On_TouchDown, default, ui);
        Touch(EasyTouch.EvtType.On_TouchUp, default, ui);
    }

    /// <summary>A finger held on the world point until done, and lifted.</summary>
    static void Hold(Game game, Vector3 at, Func<bool> done)
    {
        Touch(EasyTouch.EvtType.On_TouchStart, OnScreen(at));
        for (var i = 0; i < 300 && !done(); i++, game.Step()) Touch(EasyTouch.EvtType.On_TouchDown, OnScreen(at));
        Touch(EasyTouch.EvtType.On_TouchUp, OnScreen(at));
    }

    /// <summary>The view dragged by a finger until it is centred on the world point.</summary>
    static void View(Game game, Vector3 at)
    {
        var (look, cam, finger) = (UIManager.Instance.UILookAroundPanel.transform, Camera.main, new Vector2(Screen.width / 2f, Screen.height / 2f));
        Touch(EasyTouch.EvtType.On_TouchStart, finger);
        for (var i = 1; i <= 60; i++, game.Step())
        {
            var rest = (Vector2)(at - look.position);
            Vector2 swipe = cam.WorldToScreenPoint(cam.ScreenToWorldPoint(Vector3.zero) - (Vector3)(rest.magnitude > 1 ? rest.normalized : rest));
            EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, new Gesture { fingerIndex = 0, position = finger + swipe * i, startPosition = finger, swipeVector = swipe });
        }
        Touch(EasyTouch.EvtType.On_TouchUp, finger);
        game.Step(30);
    }

    /// <summary>The card dragged out of the hand to the world point and let go there (confirmed where the placing mode asks).</summary>
    static void DragCard(Game game, BuildBtn card, Vector3 world)
    {
        var drag = new PointerEventData(EventSystem.current) { position = new Vector2(0, 100000) };
        card.OnBeginDrag(drag);
        card.OnDrag(drag);
        Touch(EasyTouch.EvtType.On_TouchStart, card.transform.position, card.gameObject);
        for (var f = 0; f <= 20; f++, game.Step()) Touch(EasyTouch.EvtType.On_TouchDown, OnScreen(Vector3.Lerp(Vector3.zero, world, f / 20f)));
        Touch(EasyTouch.EvtType.On_TouchUp, OnScreen(world));
        card.OnEndDrag(drag);
        game.Step(10);
        game.Press("layoutConfirmBtn");
    }

    /// <summary>The skill button dragged out to the world point and let go there.</summary>
    static void DragSkill(Game game, Vector3 at)
    {
        UIManager.Instance.UISkillPanel.GetComponentInChildren<SkillBtn>().OnDrag(new PointerEventData(EventSystem.current) { position = OnScreen(at) });
        Touch(EasyTouch.EvtType.On_TouchDown, OnScreen(at));
        game.Step(3);
        Touch(EasyTouch.EvtType.On_TouchUp, OnScreen(at));
    }
}

// A returning player's start of encounter 0 (the tutorial, his first on this device): played into its first wave and lost
// there, a retry gives the tutorial's rewards again (two card shops, the warriors' barracks, coins) where it skips its
// lessons; a later start skips the lines it skips for a played level. No exception logged.
[Collection("Game 4 battle")]
public class TutorialTests
{
    readonly Game _game;
    public TutorialTests(Game game) => _game = game;

    bool InTutorial() => GameManager.Instance.SceneManager_TD is SceneManagerTutorial { bGameOver: false } && !GameManager.Instance.loading;

    [Fact]
    public void ALossAndRetryGiveTheRewardsAgainAndALaterStartSkipsTheLines()
    {
        _game.ToCamp();
        _game.NoNewErrors();
        CampPanels.ChooseMission(0, ETeamId.warMaster);
        Assert.True(_game.Until(InTutorial, 1500), "the tutorial");
        Assert.Empty(BuildManager.Instance.InHandCards);                                          // no deal: it hands its card itself
        var seen = new List<int>();
        Assert.True(TutorialPlay.Play(_game, () => WaveManager.Instance.WaveCount >= 1, seen), "the first wave called: " + string.Join(",", seen) + " / " + string.Join("\n", _game.Errors.TakeLast(3)));
        Assert.Equal(Enumerable.Range(0, 25), seen.Distinct().OrderBy(i => i));                    // each line and lesson so far

        DebugCommands.HomeHeartValue(1);                                                            // lost by the next leaks (nothing more built),
        Assert.True(TutorialPlay.Play(_game, () => GameObject.Find("ConfirmBtn") != null, build: false), "the free revive offered");
        _game.Step(30);
        Assert.True(_game.Press("ConfirmBtn"));                                                     // taken, and lost by the next one
        var ui = UIManager.Instance;
        Assert.True(TutorialPlay.Play(_game, () => ui.UINextLevelPanel.bActive, build: false), "lost");
        _game.Step(30);
        Assert.True(CampPanels.Press(ui.UINextLevelPanel.retryBtn.GetComponent<Button>()));
        Assert.True(_game.Until(() => InTutorial() && ui.UIRewardPanel.AllActiveReward.Count == 2, 1500), "the rewards again");
        Assert.All(ui.UIRewardPanel.AllActiveReward, r => Assert.Equal(EPropId.itr_majorBdShop_tuto, r.GetComponent<Prop>().id));
        Assert.Contains(BuildManager.Instance.InHandCards, c => c.id == BattleLevel.Barracks);
        Assert.Equal(-1, TutorialPlay.Prompt());                                                    // no lesson
        _game.NoNewErrors();

        _game.ToCamp();
        CampPanels.ChooseMission(0, ETeamId.warMaster);
        seen.Clear();
        Assert.True(_game.Until(InTutorial, 1500) && TutorialPlay.Play(_game, () => seen.Contains(3), seen), "the hearts' lesson");
        Assert.Equal(new[] { 3 }, seen);                                                            // its lines skipped
        _game.ToCamp();
        _game.NoNewErrors();
    }
}
