using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The task center's panel: main tasks, daily tasks and achievements by their own buttons.</summary>
[Collection("Game 2 camp")]
public class TaskCenterTests
{
    readonly Game _game;
    public TaskCenterTests(Game game) => _game = game;

    UIMainTaskPanel Open() => CampPlay.Open(_game, "TaskCenter", () => UIManager.Instance.UIMainTaskPanel);

    void Close(UIMainTaskPanel panel) => CampPlay.Close(_game, panel, panel.backBtnImage.GetComponent<Button>());

    [Fact]
    public void MainTaskSetOutWithTheWarMastersIsClaimedOnItsInfo()
    {
        _game.ToBattle(); // sets out with the war masters
        var panel = Open();
        var task = TaskManager.Instance.allTasks[0][0];
        Assert.True(task.bAchieved);
        Assert.True(CampPanels.Press(panel.mainTaskBtn));
        _game.Step(20);
        var item = panel.taskList.GetChild(0);
        Assert.True(item.Find("getRwdText").gameObject.activeSelf);
        Assert.True(CampPanels.Press(item.GetComponent<Button>()));
        _game.Step(20);
        var diamonds = CampPlay.Count(EPropId.misc_diamond);
        Assert.True(CampPanels.Press(panel.mainTaskPanelTaskInfoPanelRwdBtn.GetComponent<Button>()));
        _game.Step(30);
        Assert.True(task.bGotRewards);
        Assert.Equal(diamonds + 10, CampPlay.Count(EPropId.misc_diamond)); // what its info shows, from the server's row
        Assert.True(item.Find("acvIndicator").gameObject.activeSelf);
        Assert.True(GameManager.Instance.LoadTask(task.ID).bGotRewards);
        CampPlay.TapAwayRewards(_game);
        Close(panel);
    }

    [Fact]
    public void AnAchievementEarnedOnOneHeartIsClaimedOnItsRowAndAnUnearnedOneIsNot()
    {
        _game.ToBattle();
        Assert.Equal("HomeHeartValue done", Proxima.ProximaConsole.Run("HomeHeartValue 1"));
        Assert.Equal("GameClear done", Proxima.ProximaConsole.Run("GameClear")); // won on one heart
        var display = UIManager.Instance.UIItemDisplayPanel; // its rewards tapped away
        if (_game.Until(() => display.bActive, 300)) Assert.True(_game.Until(() => { CampPanels.Press(display.GetComponent<Button>()); return !display.bActive; }, 300));
        _game.ToCamp();
        var configs = ServerDataTable.GetConfigs("Achievement");
        var earned = configs.Single(c => c.trigger.e.Equals(EAchievement.LowHeartPassed));
        Assert.True(_game.Until(earned.IsClaimable, 300), $"{AchieveManager.lowHeartPassed.Value} low-heart passes"); // once the server has the count
        var panel = Open();
        Assert.True(CampPanels.Press(panel.achieveTaskBtn));
        _game.Step(30);
        var diamonds = CampPlay.Count(EPropId.misc_diamond);
        var rows = panel.contentAchvmtContentAchievementTableView.GetComponentsInChildren<Achievement>();
        Assert.Equal(new[] { "Win with one heart left", "Defeat 3 bosses" }, rows.Select(r => r.nameTxt.text)); // their names' terms
        foreach (var row in rows) Assert.True(CampPanels.Press(row.bgBtn)); // the earned one claims, the other opens its steps
        Assert.True(_game.Until(earned.IsClaimed, 120));
        Assert.Equal(diamonds + earned.itemRewards.Single().cnt, CampPlay.Count(EPropId.misc_diamond));
        Assert.Single(configs, c => c.IsClaimed());
        Assert.Equal("Achievements done 1 / 2", panel.bottomTitleTxt.text);
        CampPlay.TapAwayRewards(_game);
        Close(panel);

        // Quick claim: the boss beaten three times (set up by the debug console), the tab opened again claims it at once
        Assert.Equal("AddItem done", Proxima.ProximaConsole.Run("AddItem 2_3 3"));
        var other = configs.Single(c => c.trigger.e.Equals(EAchievement.DefeatBossTimes));
        Assert.True(_game.Until(other.IsClaimable, 60));
        panel = Open();
        Assert.True(CampPanels.Press(panel.achieveTaskBtn));
        _game.Step(30);
        diamonds = CampPlay.Count(EPropId.misc_diamond);
        Assert.True(CampPanels.Press(panel.achieveTaskPanelQuickClaimedBtn));
        Assert.True(_game.Until(other.IsClaimed, 120));
        Assert.Equal(diamonds + other.itemRewards.Single().cnt, CampPlay.Count(EPropId.misc_diamond));
        Assert.Equal("Achievements done 2 / 2", panel.bottomTitleTxt.text);
        CampPlay.TapAwayRewards(_game);
        Close(panel);
    }
}

/// <summary>Daily tasks locked, with the start's collection: before any test clears encounter 2 (index 1), the plain
/// battle the other tests play.</summary>
[Collection("Game 1 start")]
public class DailyTaskLockTests
{
    readonly Game _game;
    public DailyTaskLockTests(Game game) => _game = game;

    [Fact]
    public void DailyTasksStayLockedUntilTheirEncounterIsCleared()
    {
        _game.ToCamp();
        var panel = CampPlay.Open(_game, "TaskCenter", () => UIManager.Instance.UIMainTaskPanel);
        Assert.False(SdkManager.Player.Exist(ETaskType.DailyTask));
        Assert.True(panel.dailyTaskBtnMask.gameObject.activeSelf);
        Assert.Equal("Unlocks after encounter 2", panel.dailyTaskMaskText.text); // the advance reward that opens them
        CampPanels.Press(panel.dailyTaskBtn);
        _game.Step(20);
        Assert.False(panel.dailyTaskPanel.gameObject.activeSelf);
        CampPlay.Close(_game, panel, panel.backBtnImage.GetComponent<Button>());
    }
}
