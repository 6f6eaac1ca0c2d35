using System.Linq;
using Xunit;

/// <summary>The mission hub's panel lists the first story's encounters and the team; taps choose and start one.
/// An infinity card of advance 8 on shows its team's leaderboard; a tap on an infinity card greys confirm unless its advance is held.</summary>
[Collection("Game 2 camp")]
public class MissionPanelTests
{
    readonly Game _game;
    public MissionPanelTests(Game game) => _game = game;

    [Fact]
    public void TheHubOpensTheStoryAndItsBackButtonClosesIt()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        CampPanels.Tap(_game.Find("MissionHub"));
        _game.Step(30);
        var panel = UIMissionPanel.instance;
        Assert.True(panel.bActive);
        var missions = panel.advanceOptionsList.GetComponentsInChildren<AdvanceOption>().Select(o => o.nameMaskNameTxt.text);
        Assert.Equal(new[] { "Encounter 1", "Encounter 2", "Encounter 3", "Encounter 4" }, missions);
        Assert.Single(panel.mainPanelTeamList.GetComponentsInChildren<MissionTeamContainer>());
        Assert.Equal(("Start", "Teams 1/1"), (panel.confirmBtnText.text, panel.teamRequireText.text));
        Assert.True(CampPanels.Press(panel.advanceSwitchBtn)); // the modes' switches, each with its label
        _game.Step(30);
        Assert.Equal(new[] { "Encounters", "Infinity", "Simulated training" }, new[] { panel.switchPanelEnocunterSwitchBtn,
            panel.switchPanelInfinitySwitchBtn, panel.switchPanelSimulateTrainingSwitchBtn }.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text));
        Assert.True(CampPanels.Press(panel.advanceSwitchBtn));
        _game.Step(30);
        Assert.True(CampPanels.Press(panel.bottomChangeTeamBtn)); // the team choice: the team held, its first skin too
        _game.Step(10);
        Assert.DoesNotContain(ETeamId.none, panel.teamList.GetComponentsInChildren<MissionTeamContainer>().Select(c => c.teamId)); // the teams only
        Assert.Equal(("Contract level 1", "War master"), (panel.titleLevelText.text, panel.skinNameTxt.text));
        Assert.True(CampPanels.Press(panel.bottomSelectedBtn));
        _game.Step(30);
        Assert.True(CampPanels.Press(panel.backBtn));
        _game.Step(30);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Empty(_game.Errors.Skip(errors));
    }

    [Fact]
    public void TappingAnEncounterAndATeamStartsItsBattle()
    {
        _game.ToBattle();
        Assert.Equal(1, AdvanceManager.Instance.selectedEncounterAdvance.Value);
        Assert.Equal(new[] { ETeamId.warMaster }, TeamManager.Instance.SelectedTeams);
        _game.ToCamp();
    }

    // A run of infinity advance 8 (unlocked from the debug console) ends when the base falls (no ad to revive by:
    // declined); its cleared waves go to its team's board, which the mission panel's card shows with the player's rank.
    [Fact]
    public void AnInfinityRunOfAdvance8ReportsItsScoreAndItsCardShowsTheBoard()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        foreach (var held in new System.Enum[] { EMissionType.infinity, EInfinityAdvanceLv.Lv0, EInfinityAdvanceLv.Lv8 }) // the mode, its first advance, the 8th
        {
            var item = EnumDataTable.GetServerItem(held);
            Proxima.ProximaConsole.Run($"AddItem {item.Tid}_{item.Key} 1");
            Assert.True(_game.Until(() => SdkManager.Player.Exist(held)));
        }
        var scene = BattleTests.ToInfinityBattle(_game, 8);
        Assert.Equal(8, scene.currentMission.advance);
        var announced = UnityEngine.Object.FindObjectsOfType<UIAnnouncePanel>(true).Single().level; // its announcement names it
        Assert.True(_game.Until(() => announced.text != ""), announced.text);
        Assert.Equal("Infinity 8", announced.text);
        Assert.True(_game.Until(() => scene.nextWaveBtn.gameObject.activeInHierarchy, 120));
        _game.Step(100); // the button takes one tap in 1.5 s
        scene.nextWaveBtn.onClick.Invoke(); // then the waves come on their own: the curses offered taken, the revive declined
        Assert.True(_game.Until(() => !_game.Press("pickBtn") && _game.Press("CancelBtn"), 60 * 120), "the revive offered: hearts " + HomeBaseController.Instance.Heart);
        Assert.True(_game.Until(() => scene.bGameOver, 600));
        var waves = WaveManager.Instance.ClearedWaveCount;
        _game.ToCamp();
        Assert.True(_game.Until(() => _game.Server.Scores.Contains(("8#1", SdkManager.userState.User.Id, waves))));

        UIMissionPanel panel = null;
        void OpenInfinity()
        {
            panel = UIMissionPanel.instance;
            CampPanels.Tap(_game.Find("MissionHub"));
            _game.Step(30);
            Assert.True(CampPanels.Press(panel.advanceSwitchBtn) && CampPanels.Press(panel.switchPanelInfinitySwitchBtn));
            _game.Step(30);
        }
        AdvanceOption Card(int advance) => panel.advanceOptionsList.GetComponentsInChildren<AdvanceOption>().First(o => o.nameMaskNameTxt.text == $"Infinity {advance}");
        OpenInfinity();
        Assert.Equal("Clear encounter 5", Card(2).maskUnlockRequire.GetChild(0).GetComponentInChildren<UnityEngine.UI.Text>(true).text); // not held: what opens it
        var record = Card(8).recordPanelRecords.GetChild(0);
        Assert.True(_game.Until(() => record.GetChild(1).GetChild(0).gameObject.activeSelf));
        Assert.Equal(waves.ToString(), record.GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Text>().text); // the board's top
        Assert.EndsWith("(1)</color>", record.GetChild(2).GetChild(0).GetComponent<UnityEngine.UI.Text>().text); // first on it
        // A tap on a card sets confirm by its advance: 9, not held, greys it; 8, held, starts its battle; again after a give-up.
        void Settle() => _game.Until(() => !panel.advanceOptionsListCurveLayout.animating && panel.advanceOptionsListCurveLayout.interactable, 600);
        for (var run = 0; run < 2; run++)
        {
            if (run == 1) OpenInfinity();
            Settle();
            Assert.True(CampPanels.Press(Card(9).GetComponent<UnityEngine.UI.Button>()));
            Settle();
            Assert.False(panel.confirmBtn.interactable);
            Assert.True(CampPanels.Press(Card(8).GetComponent<UnityEngine.UI.Button>()));
            Settle();
            Assert.True(CampPanels.Press(panel.confirmBtn));
            BattleTests.TakeDeal(_game);
            Assert.Equal(8, Assert.IsType<SceneManagerInfinity>(GameManager.Instance.SceneManager_TD).currentMission.advance);
            BattleTests.GiveUpInfinity(_game);
        }
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
