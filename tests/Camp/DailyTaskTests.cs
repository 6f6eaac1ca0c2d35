using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Past the prologue, with the daily tasks open (since encounter 2), the task center's daily list rolls the
/// day's task; its refresh button swaps it once for a task of another kind (unless the battles before did it already).
/// The task's kind is played in a battle (its shop taken after the first wave, or the encounter won) and its reward
/// claimed on its row.</summary>
[Collection("Game 9 camp past the prologue")]
public class DailyTaskTests
{
    readonly Game _game;
    public DailyTaskTests(Game game) => _game = game;

    [Fact]
    public void TheDaysTaskIsRolledRefreshedOnceForAnotherKindPlayedAndClaimed()
    {
        _game.ToCamp();
        ProgressTests.PastThePrologue(_game);
        var errors = _game.Errors.Count;
        _game.Step(30);
        var daily = Object.FindObjectOfType<UIDailyRewardPanel>(); // the check-in may pop up first
        if (daily) CampPanels.Press(daily.topBackBtn);
        var panel = OpenDaily();
        var task = Assert.Single(TaskManager.Instance.assignedDailyTaskList);
        var refresh = panel.dailyTaskList.GetChild(0).Find("refreshBtn").GetComponent<Button>();
        Assert.Equal(!task.bAchieved, refresh.gameObject.activeSelf); // (a task done by the battles before, e.g. an encounter won, is only claimed)
        if (!task.bAchieved)
        {
            var kind = task.dailyTaskId;
            Assert.True(CampPanels.Press(refresh));
            _game.Step(30);
            task = Assert.Single(TaskManager.Instance.assignedDailyTaskList);
            Assert.NotEqual(kind, task.dailyTaskId);
            Assert.False(refresh.gameObject.activeSelf); // once a day
        }
        CampPlay.Close(_game, panel, panel.backBtnImage.GetComponent<Button>());

        if (!task.bAchieved && task.dailyTaskId == EDailyTaskId.expedition) // the encounter's one level won
        {
            _game.ToBattle();
            Assert.Equal("GameClear done", Proxima.ProximaConsole.Run("GameClear"));
            var display = UIManager.Instance.UIItemDisplayPanel;
            if (_game.Until(() => display.bActive, 300)) Assert.True(_game.Until(() => { CampPanels.Press(display.GetComponent<Button>()); return !display.bActive; }, 300));
            _game.ToCamp();
        }
        else if (!task.bAchieved) // its shop among the first wave's rewards, its offer taken
        {
            var battle = BattleFxPlay.FirstWaveRewards(_game);
            BattleFxPlay.TapReward(_game, task.dailyTaskId switch
            {
                EDailyTaskId.treasureHunter => EPropId.itr_treasureSupply_infinite,
                EDailyTaskId.enchantTeam => EPropId.itr_enchantShop_infinite,
                _ => EPropId.itr_infntSkillShop,
            });
            BattleFxPlay.Done(_game, battle);
        }
        var diamonds = CampPlay.Count(EPropId.misc_diamond);
        panel = OpenDaily();
        var row = panel.dailyTaskList.GetChild(0);
        Assert.True(row.Find("highlight").gameObject.activeSelf); // achieved
        var reward = int.Parse(row.Find("rwdImg").GetComponentInChildren<Text>().text); // its diamonds
        Assert.True(CampPanels.Press(row.GetComponent<Button>()));
        _game.Step(10);
        Assert.True(CampPanels.Press(Object.FindObjectOfType<DialogView>().layoutCancelBtn)); // no ad to double it
        Assert.True(_game.Until(() => Assert.Single(TaskManager.Instance.assignedDailyTaskList).bGotRewards, 120));
        Assert.True(row.Find("acvIndicator").gameObject.activeSelf);
        Assert.Equal(diamonds + reward, CampPlay.Count(EPropId.misc_diamond));
        var rewards = UIManager.Instance.UIItemDisplayPanel;
        Assert.True(rewards.bActive);
        Assert.True(CampPanels.Press(rewards.GetComponent<Button>()));
        CampPlay.Close(_game, panel, panel.backBtnImage.GetComponent<Button>());
        Assert.DoesNotContain(_game.Errors.Skip(errors), e => !e.Contains("HomeBaseController.OnTriggerStay2D"));
    }

    UIMainTaskPanel OpenDaily()
    {
        var panel = CampPlay.Open(_game, "TaskCenter", () => UIManager.Instance.UIMainTaskPanel);
        Assert.True(CampPanels.Press(panel.dailyTaskBtn));
        _game.Step(30);
        return panel;
    }
}
