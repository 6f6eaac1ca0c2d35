using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>M5: past the prologue, with the daily tasks open (their item, from the debug console), the task center's
/// daily list rolls the day's task; its refresh button swaps it once for a task of another kind.</summary>
[Collection("Game 9 camp past the prologue")]
public class DailyTaskTests
{
    readonly Game _game;
    public DailyTaskTests(Game game) => _game = game;

    [Fact]
    public void TheDaysTaskIsRolledAndRefreshedOnceForAnotherKind()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        for (var i = 0; i < 11 && !MissionStoryManager.IsProloguePassed(); i++) Proxima.ProximaConsole.Run("passadv");
        var item = EnumDataTable.GetServerItem(ETaskType.DailyTask);
        if (!SdkManager.Player.Exist(ETaskType.DailyTask)) Assert.Equal("AddItem done", Proxima.ProximaConsole.Run($"AddItem {item.Tid}_{item.Key}"));
        _game.Step(30);
        var daily = Object.FindObjectOfType<UIDailyRewardPanel>(); // the check-in may pop up first
        if (daily) CampPanels.Press(daily.topBackBtn);
        var panel = CampPlay.Open(_game, "TaskCenter", () => UIManager.Instance.UIMainTaskPanel);
        Assert.True(CampPanels.Press(panel.dailyTaskBtn));
        _game.Step(30);
        var tasks = TaskManager.Instance.assignedDailyTaskList;
        var kind = Assert.Single(tasks).dailyTaskId;
        var refresh = panel.dailyTaskList.GetChild(0).Find("refreshBtn").GetComponent<Button>();
        Assert.True(CampPanels.Press(refresh));
        _game.Step(30);
        Assert.NotEqual(kind, Assert.Single(tasks).dailyTaskId);
        Assert.False(refresh.gameObject.activeSelf); // once a day
        CampPlay.Close(_game, panel, panel.backBtnImage.GetComponent<Button>());
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
