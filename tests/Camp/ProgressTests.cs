using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Each open encounter won by play (its deal taken, two cards built from the hand, the waves called) opens the
/// next, to the prologue's end (the hub's first opening after it, sliding to chapter one, centres the card its confirm
/// starts); past it the HUD's backpack and check-in buttons show and the daily tasks are open; the
/// mission hub's training switch shows its tip (the mode opens past the encounters held).</summary>
[Collection("Game 9 camp past the prologue")]
public class ProgressTests : BattleHudTest
{
    public ProgressTests(Game game) : base(game) { }

    /// <summary>The player past the prologue by play (whichever of this collection's tests runs first plays it).</summary>
    internal static void PastThePrologue(Game game) => new ProgressTests(game).WinToTheProloguesEnd();

    void WinToTheProloguesEnd()
    {
        var playing = !MissionStoryManager.IsProloguePassed();
        while (!MissionStoryManager.IsProloguePassed())
        {
            var encounter = AdvanceManager.maxEncounterAdvanceLv.Value.x;
            _game.ToCamp();
            CampPanels.ChooseMission(encounter, ETeamId.warMaster);
            BattleTests.TakeDeal(_game, Scenes.FirstTeamCards);
            Assert.Equal(encounter, GameManager.Instance.SceneManager_TD.currentMission.advance);
            var hand = BuildManager.Instance.InHandCards.OrderBy(c => c.GetCardPrice()).Select(c => c.id).ToList(); // what the deal gave, the cheapest first
            DragCard(hand[0], BuildLand() + Vector3.left);
            DragCard(hand[1], BuildLand() + Vector3.right);
            NextWave();
            Tap(_game.Find("SpeedUpBtn"));
            var (scene, ui) = (GameManager.Instance.SceneManager_TD, UIManager.Instance);
            bool Over() // the curse offered before a wave: the first taken
            {
                if (ui.UICurseSelectPanel is { bActive: true } curse && curse.gameObject.activeInHierarchy)
                    curse.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
                return scene.bGameOver && ui.UIItemDisplayPanel.bActive;
            }
            // the third as soon as the wave's coins pay for it
            if (_game.Until(() => Over() || Object.FindObjectsOfType<BuildBtn>().Any(b => b.id == hand[2] && b.interactable), 60 * 60) && !Over())
                DragCard(hand[2], BuildLand() + Vector3.up);
            Assert.True(_game.Until(Over, 60 * 150), $"encounter {encounter} over");
            Assert.True(HomeBaseController.Instance.Heart > 0, $"encounter {encounter} won");
            _game.ToCamp();
            Assert.Equal(encounter + 1, AdvanceManager.maxEncounterAdvanceLv.Value.x); // the next one open
        }
        if (playing) ConfirmStartsTheCentredCard();
    }

    /// <summary>The hub's first opening past the prologue slides to chapter one: confirm starts the card it centres.</summary>
    void ConfirmStartsTheCentredCard()
    {
        Assert.True(_game.Until(() => _game.Find("UIDailyRewardBtn").activeInHierarchy, 300));
        _game.Step(30);
        if (Object.FindObjectOfType<UIDailyRewardPanel>() is { } daily) CampPanels.Press(daily.topBackBtn); // the check-in pops up first
        var panel = UIMissionPanel.instance;
        var cards = panel.advanceOptionsListCurveLayout;
        CampPanels.Tap(_game.Find("MissionHub"));
        _game.Step(30);
        Assert.True(_game.Until(() => !cards.animating && cards.interactable, 600));
        _game.Step(30);
        var centred = cards.children[cards.index].GetComponent<AdvanceOption>().nameMaskNameTxt.text;
        Assert.True(CampPanels.Press(panel.confirmBtn));
        BattleTests.TakeDeal(_game);
        var advance = GameManager.Instance.SceneManager_TD.currentMission.advance;
        Assert.Equal((4, "Encounter 5"), (advance, centred));
        _game.ToCamp();
    }

    [Fact]
    public void EachEncounterWonOpensTheNextAndPastThePrologueTheHudButtonsShow()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        PastThePrologue(_game);
        Assert.Equal(4, AdvanceManager.maxEncounterAdvanceLv.Value.x);
        Assert.True(_game.Until(() => _game.Find("UIBackpackBtn").activeInHierarchy && _game.Find("UIDailyRewardBtn").activeInHierarchy, 300));
        Assert.True(SdkManager.Player.Exist(ETaskType.DailyTask)); // opened with encounter 2
        var daily = Object.FindObjectOfType<UIDailyRewardPanel>(); // the check-in may pop up first
        if (daily) CampPanels.Press(daily.topBackBtn);

        var panel = UIMissionPanel.instance;
        CampPanels.Tap(_game.Find("MissionHub"));
        var cards = panel.advanceOptionsListCurveLayout;
        Assert.True(_game.Until(() => !cards.animating && cards.interactable, 600));
        Assert.True(CampPanels.Press(panel.advanceSwitchBtn) && CampPanels.Press(panel.switchPanelSimulateTrainingSwitchBtn));
        Assert.True(_game.Until(() => Object.FindObjectsOfType<UITips>().Any(t => t.bActive && t.infoTxt.text.StartsWith("Clear encounter ")), 60)); // past the ones held (after the wait UIManager keeps for earlier tips)
        Assert.True(CampPanels.Press(panel.backBtn));
        _game.Step(30);
        Assert.DoesNotContain(_game.Errors.Skip(errors), e => !e.Contains("HomeBaseController.OnTriggerStay2D")); // (a leak's heart flash: the HUD's)
    }
}
