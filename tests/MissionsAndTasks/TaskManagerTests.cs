using System.Linq;
using UnityEngine;
using Xunit;

// Daily tasks through TaskManager (main tasks run through the camp's task center: tests/Camp/TaskCenterTests).
[Collection("Engine")]
public class TaskManagerTests
{
    static TaskManager.DailyTask Daily(EDailyTaskId id, EDailyTask reward) => new TaskManager.DailyTask
    {
        dailyTaskId = id, phase = new[] { 1 },
        targets = new[] { new TaskTarget { targetValue = 1 } },
        itemReward = new ItemReward { serverId = reward },
    };

    // With the debug console's "AddItem" and "redailytask": daily tasks open with the DailyTask item; a refresh rolls a kind not held
    // yet, one task can be swapped for another kind, a claimed task is dropped on the next roll.
    [Fact]
    public void DailyTasksRollOncePerKindSwapOneAndDropClaimedOnes()
    {
        MissionsAndTasksWorld.Reset();
        MissionsAndTasksWorld.Game();
        var tasks = MissionsAndTasksWorld.Make<TaskManager>();
        tasks.phaseOfEncounterAdv = new System.Collections.Generic.List<int> { 5, 10 };
        AdvanceManager.maxEncounterAdvanceLv.Value = Vector2Int.zero; // a new player: first daily-task phase
        tasks.dailyTasksInfo[EDailyTaskId.expedition] = new() { Daily(EDailyTaskId.expedition, EDailyTask.expedition_0) };
        tasks.dailyTasksInfo[EDailyTaskId.treasureHunter] = new() { Daily(EDailyTaskId.treasureHunter, EDailyTask.treasureHunter_0) };

        DebugCommands.RefreshDailyTask();
        Assert.Empty(tasks.assignedDailyTaskList);           // locked until the player owns the DailyTask item
        DebugCommands.AddItem("12_1", 1);
        Assert.True(SdkManager.Player.Exist(ETaskType.DailyTask));

        DebugCommands.RefreshDailyTask();
        DebugCommands.RefreshDailyTask();
        var kinds = tasks.assignedDailyTaskList.Select(t => t.dailyTaskId).ToList();
        Assert.Equal(2, kinds.Distinct().Count());
        Assert.Equal(NtpEx.UtcNow.Date, tasks.dailyTaskDateTime.Value);

        tasks.dailyTasksInfo[EDailyTaskId.enchantTeam] = new() { Daily(EDailyTaskId.enchantTeam, EDailyTask.enchantTeam_0) };
        tasks.RefreshDailyTask(0);                           // the refresh button on the first task
        Assert.Equal(EDailyTaskId.enchantTeam, tasks.assignedDailyTaskList[0].dailyTaskId);
        Assert.Equal(1, tasks.assignedDailyTaskList[0].refreshCount);

        var claimed = 0;
        tasks.OnDailyTaskGetReward += () => claimed++;
        var first = tasks.assignedDailyTaskList[0];
        first.GetRewards();
        Assert.Equal(1, claimed);
        Assert.True(first.bGotRewards);
        tasks.dailyTasksInfo[EDailyTaskId.enchantTeam] = new() { Daily(EDailyTaskId.enchantTeam, EDailyTask.enchantTeam_1) };
        DebugCommands.RefreshDailyTask();                    // next day: the claimed one is gone, a new kind comes in
        Assert.DoesNotContain(first, tasks.assignedDailyTaskList);
        Assert.Equal(2, tasks.assignedDailyTaskList.Count);
    }
}
