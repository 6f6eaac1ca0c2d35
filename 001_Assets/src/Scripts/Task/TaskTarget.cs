/*
 * Defines task-target variants, each a TaskTarget subclass that measures one kind of game progress
 * in TargetProgress against targetValue. Event-driven targets attach handlers to static events or
 * singleton events in AddDelegate, detach the same handlers in RemoveDelegate, and add one to
 * progress per matching event. Snapshot targets recount a total from saved manager data, both in
 * IsTargetAchieve and in their listeners, and only ever raise TargetProgress. Several targets also
 * fill localized title or daily-task text with their team name and numbers.
 */
using UnityEngine;
using System.Linq;
using Proxima;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using System;
using System.ComponentModel.Design;
using Luban;
using I2.Loc;
using static Cinemachine.DocumentationSortingAttribute;

[LabelText("清理某阵容关卡多少轮有效敌人")]
public class CheckTeamInLibrary : TaskTarget
{
    public ETeamId checkTeam = ETeamId.none;
    public override void AddDelegate()
    {
        Library.OnCheckTeam += OnCheckTeam;
    }
    public override void RemoveDelegate()
    {
        Library.OnCheckTeam -= OnCheckTeam;
    }
    public void OnCheckTeam(ETeamId teamId)
    {
        if (teamId == checkTeam)
        {
            TargetProgress++;
        }
    }
    //标题显示进度
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        string teamName = LocalizationManager.GetTranslation(ETranslateType.ETeamId.ToString() + "/" + checkTeam.ToString());
        // The key is built from the task id and the 1-based target index; for taskID (2,3) and
        // targetIndex 0 it is "Task/Task2-3/TaskTargetInfo/1", and the text gets {0} as the team
        // name and {1} as targetValue.
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString() + "/" + $"Task{taskID.x}-{taskID.y}" + "/" + ETranslateType.TaskTargetInfo.ToString() + "/" + (targetIndex + 1).ToString()), teamName, targetValue);
    }
}

[LabelText("完成多少次隧道关卡")]
public class ClearEncounterTgtTimesWithCertainTeam : TaskTarget
{
    public ETeamId teamId;
    public override void AddDelegate()
    {
        // The handler is attached only when a SceneManager_TD exists at subscription time, so
        // outside that scene nothing is counted.
        if (GameManager.Instance.SceneManager_TD)
        {
            GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance += ClearEncounter;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance -= ClearEncounter;
        }
    }
    void ClearEncounter(int adv)
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            if (TeamManager.Instance.SelectedTeams.Contains(teamId))
            {
                TargetProgress++;
            }
        }
    }
    public override string GetDailyTaskInfo(string text)
    {
        string teamName = LocalizationManager.GetTranslation(ETranslateType.ETeamId.ToString() + "/" + teamId.ToString());
        // Daily text placeholders are {0} targetValue, {1} current progress and {2} the localized
        // team name.
        text = string.Format(text, targetValue, TargetProgress, teamName);
        return text;
    }
}

[LabelText("无尽完成多少轮指定阵容怪")]
public class ClearIfntWaveTgtTimesWithCertainTeam : TaskTarget
{
    public ETeamId teamId;
    public override void AddDelegate()
    {
        // Subscribes only when the current scene manager's mission type is infinity, so wave
        // clears in other modes never reach OnClearWave.
        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity)
        {
            WaveManager.Instance.OnClearEnemyOfWave += OnClearWave;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= OnClearWave;
        }
    }
    void OnClearWave(int waveId)
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            if (TeamManager.Instance.SelectedTeams.Contains(teamId)|| teamId == ETeamId.none)
            {
                TargetProgress++;
            }
        }
    }
    public override string GetDailyTaskInfo(string text)
    {
        string teamName = LocalizationManager.GetTranslation(ETranslateType.ETeamId.ToString() + "/" + teamId.ToString());
        text = string.Format(text, targetValue, TargetProgress, teamName);
        return text;
    }
}

[LabelText("无尽完成多少轮指定阵容怪")]
public class ClearAnyAdvanceWithCertainTeam : TaskTarget
{
    public ETeamId teamId;
    public ETeamId exludeTeamId;
    public override bool IsTargetAchieve()
    {
        // The recount runs only while the target is unmet, so a finished target keeps its value
        // without reloading records.
        if (TargetProgress < targetValue)
        {
            int count = 0;
            // Loads the best-clear records on first use so the loop below has data to read.
            if (MissionManager.Instance.BestAdvanceClearInfoDict == null)
            {
                GameManager.Instance.LoadBestAdvanceClearInfo();
            }
            foreach (var pair in MissionManager.Instance.BestAdvanceClearInfoDict)
            {
                // An advance counts once if any of its records matches; with teamId A and
                // exludeTeamId B, a record picking {A, C} matches while {A, B} or an empty pick
                // list does not.
                if (pair.Value.Any(info =>
                {
                    if (info.pickedTeams.Count > 0)
                    {
                        if (teamId == ETeamId.none || info.pickedTeams.Contains(teamId))
                        {
                            return exludeTeamId == ETeamId.none || !info.pickedTeams.Contains(exludeTeamId);
                        }
                    }
                    return false;
                }))
                {
                    count++;
                }
            }
            // Progress only rises to the recount, so increments from the live listeners are never
            // pulled back down by it.
            if (count > TargetProgress)
            {
                TargetProgress = count;
            }
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            //无尽
            GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance += ClearAllLvOfAdvanceListener;
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance += ClearInfinityAdvance;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            //无尽
            GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance -= ClearAllLvOfAdvanceListener;
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance -= ClearInfinityAdvance;
        }
    }
    void ClearAllLvOfAdvanceListener(int adv)
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            // Live clears use the currently selected teams with the same include and exclude rules
            // as the saved-record check.
            if (teamId == ETeamId.none || TeamManager.Instance.SelectedTeams.Contains(teamId))
            {
                if (exludeTeamId == ETeamId.none || !TeamManager.Instance.SelectedTeams.Contains(exludeTeamId))
                {
                    TargetProgress++;
                }
            }
        }
    }
    void ClearInfinityAdvance(Vector2Int advanceWave)
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            //无尽
            if (teamId == ETeamId.none || TeamManager.Instance.SelectedTeams.Contains(teamId))
            {
                if (exludeTeamId ==ETeamId.none || !TeamManager.Instance.SelectedTeams.Contains(exludeTeamId))
                {
                    TargetProgress++;
                }
            }
        }
    }
    //标题显示进度
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        string teamName = LocalizationManager.GetTranslation(ETranslateType.ETeamId.ToString() + "/" + teamId.ToString());
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString() + "/" + $"Task{taskID.x}-{taskID.y}" + "/" + ETranslateType.TaskTargetInfo.ToString() + "/" + (targetIndex + 1).ToString()), teamName, targetValue);
    }
}

[LabelText("升级建筑物")]
public class UpgradeInstallationTargetTimes : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            if (CraftManager.Instance != null)
            {
                // The argument is unused by the listener, so passing null just forces a recount
                // from CraftManager data.
                InstallationUpgradeListener(null);
            }
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        ResearchHouse.OnInstallationUpgrade += InstallationUpgradeListener;
    }
    public override void RemoveDelegate()
    {
        ResearchHouse.OnInstallationUpgrade -= InstallationUpgradeListener;
    }
    void InstallationUpgradeListener(InstallationData data)
    {
        var temp = 0;
        foreach (var pair in CraftManager.Instance.InstallationDatasDict)
        {
            temp += pair.Value.lv;
        }
        if (temp > TargetProgress)
        {
            TargetProgress = temp;
        }
    }

}

[LabelText("升级建筑物")]
public class LuckyRollInMarketTimes : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            if (GameManager.Instance && GameManager.Instance.LuckyRollCount.Value.Values.Sum() > TargetProgress)
            {
                TargetProgress = GameManager.Instance.LuckyRollCount.Value.Values.Sum();
            }
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        Market.OnLuckyRoll += OnLuckyRoll;
    }
    public override void RemoveDelegate()
    {
        Market.OnLuckyRoll -= OnLuckyRoll;
    }
    void OnLuckyRoll()
    {
        // Assigns the sum directly on each roll, unlike IsTargetAchieve which only raises
        // progress.
        TargetProgress = GameManager.Instance.LuckyRollCount.Value.Values.Sum();
    }
}

[LabelText("制定阵容的无尽关卡到达特定波次")]
public class ClearTargetAdvanceThreeStar : TaskTarget
{
    public int targetAdvance = -1;
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            // The event argument is ignored, so -1 here only triggers a recount from saved
            // records.
            ClearAllLvOfAdvanceListener(-1);
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            //地图
            GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance += ClearAllLvOfAdvanceListener;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            //地图
            GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance -= ClearAllLvOfAdvanceListener;
        }
    }
    void ClearAllLvOfAdvanceListener(int advance)
    {
        var sum = 0;
        if (MissionManager.Instance.BestAdvanceClearInfoDict == null)
        {
            GameManager.Instance.LoadBestAdvanceClearInfo();
        }
        foreach (var pair in MissionManager.Instance.BestAdvanceClearInfoDict)
        {
            // A key matching targetAdvance counts, or every key when targetAdvance is -1; each
            // advance adds at most one.
            if (pair.Key == targetAdvance || targetAdvance == -1)//所有的阵容
            {
                if (pair.Value.Find(ad => ad.satisfiedStar.Count >= 3) != null)
                {
                    sum++;
                }
            }
        }

        if (sum > TargetProgress)
        {
            TargetProgress = sum;
        }
    }
}

[LabelText("无尽完成多少轮指定阵容怪")]
public class GetTotalStars : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        if(TargetProgress < targetValue)
        {
            if(MissionManager.Instance.BestAdvanceClearInfoDict == null)
            {
                GameManager.Instance.LoadBestAdvanceClearInfo();
            }
            // Takes the maximum satisfied-star count within each advance's record list, then sums
            // those maxima.
            var sum = MissionManager.Instance.BestAdvanceClearInfoDict.Values.Sum(t => t.Max(i => i.satisfiedStar.Count));
            if(sum > TargetProgress)
            {
                TargetProgress = sum;
            }
        }
        return base.IsTargetAchieve();
    }
}

[LabelText("每日进度达标次数")]
public class DailyProgressFinishCountTarget : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        // Skipped when no TaskManager instance exists, leaving progress as it was.
        if (TaskManager.Instance && TaskManager.Instance.dailyProgressFinishCount.Value > TargetProgress)
        {
            TargetProgress = TaskManager.Instance.dailyProgressFinishCount.Value;
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        TaskCenter.OnDailyTaskGetReward += OnDailyTaskGetReward;
    }
    public override void RemoveDelegate()
    {
        TaskCenter.OnDailyTaskGetReward -= OnDailyTaskGetReward;
    }
    void OnDailyTaskGetReward(EDailyTaskId taskId)
    {
        TargetProgress = TaskManager.Instance.dailyProgressFinishCount.Value;
    }
}

[LabelText("击破关卡所有Boss的次数")]
public class KillBossInStageTargetTimes : TaskTarget
{
    public EStage targetStage = EStage.none;
    public override void AddDelegate()
    {
        // Calls the base subscription first, then attaches to WaveManager only if one exists at
        // that moment.
        base.AddDelegate();
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnEnemyDie += OnEnemyDie;
        }
    }
    public override void RemoveDelegate()
    {
        base.RemoveDelegate();
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnEnemyDie -= OnEnemyDie;
        }
    }
    public void OnEnemyDie(Transform enmy)
    {
        // The enemy's id comes from its Prop component and decides both the boss check and the
        // stage check.
        var id = enmy.GetComponent<Prop>().id;
        if (PropManager.IsBoss(id))
        {
            if(targetStage == EStage.none || PropManager.IsEnemyInStage(id, targetStage))
            {
                TargetProgress++;
            }
        }
    }
}

[LabelText("升级卡牌到目标等级")]
public class UpgradeNumOfCardToTargetLv : TaskTarget
{
    public int targetLv;
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            // Placeholder arguments; the listener ignores them and recounts all teams.
            UpgradeListener(ETeamId.none, EPropId.none);
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        TrainCamp.OnUpgrade += UpgradeListener;
    }
    public override void RemoveDelegate()
    {
        TrainCamp.OnUpgrade -= UpgradeListener;
    }
    void UpgradeListener(ETeamId teamId, EPropId propId)
    {
        int sum = 0;
        foreach (var teamInfo in TeamManager.Instance.TeamInfoDict)
        {
            foreach (var card in teamInfo.Value.cardLvDict)
            {
                if (card.Value.Value >= targetLv)
                {
                    sum++;
                }
            }
        }
        if (sum > TargetProgress)
        {
            TargetProgress = sum;
        }
    }
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        // Here {0} is targetValue and {1} is targetLv, the reverse of the team targets' order.
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString() + "/" + $"Task{taskID.x}-{taskID.y}" + "/" + ETranslateType.TaskTargetInfo.ToString() + "/" + (targetIndex + 1).ToString()), targetValue, targetLv);
    }
}

[LabelText("玩家升级套件达到最高级")]
public class UpgradeTargetPlayerUpgradeToMaxLv : TaskTarget
{
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            if (CraftManager.Instance != null)
            {
                PlayerUpgradeListener(null);
            }
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        ResearchHouse.OnPlayerUpgrade += PlayerUpgradeListener;
    }
    public override void RemoveDelegate()
    {
        ResearchHouse.OnPlayerUpgrade -= PlayerUpgradeListener;
    }
    void PlayerUpgradeListener(PlayerUpgradeData data)
    {
        var count = 0;
        foreach (var pair in CraftManager.Instance.PlayerUpgradeDataDict)
        {
            // An upgrade with three per-level entries counts once its lv is 3 or more.
            if(pair.Value.lv >= pair.Value.upgradeInfoEachLv.Count)
            {
                count++;
            }
        }
        if (count > TargetProgress)
        {
            TargetProgress = count;
        }
    }
}

[LabelText("无尽模式通关一定波数的关卡次数")]
public class ClearNumInfinityTargetWaves : TaskTarget
{
    public int targetWaves;
    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            // The wave argument is unused; a zero vector just triggers a recount.
            ClearInfinityWaveOfAdvanceListener(new Vector2Int(0, 0));
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            //无尽
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance += ClearInfinityWaveOfAdvanceListener;
        } 
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            //无尽
            GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance -= ClearInfinityWaveOfAdvanceListener;
        }
    }
    void ClearInfinityWaveOfAdvanceListener(Vector2Int adWave)
    {
        var sum = 0;
        // Reloads best-clear records on every call, not only when missing, so the counts reflect
        // current saves.
        GameManager.Instance.LoadBestAdvanceClearInfo();
        foreach (var pair in MissionManager.Instance.BestInfinityAdClearInfoDict)
        {
            // With targetWaves 20 and best waves 25 and 18 across two advances, this pass yields
            // 1.
            if(pair.Value.Max(info => info.clearedWave) >= targetWaves)
            {
                sum++;
            }
        }
      
        if (sum > TargetProgress)
        {
            TargetProgress = sum;
            // Returning here skips the second pass once the saved records already raised progress.
            return;
        }
        sum = 0;
        // Second pass reads each infinity scene's saved data, skipping scenes with none, and
        // counts those whose cleared wave reaches targetWaves.
        foreach (var pair in AdvanceManager.Instance.InfinityAdvanceSceneManagerDict)
        {
            var data = GameManager.Instance.LoadInfinityData(pair.Key);
            if (data != null)
            {
                if (data.clearedWave >= targetWaves)
                {
                    sum++;
                }
            }
        }

        if (sum > TargetProgress)
        {
            TargetProgress = sum;
        }
    }
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString() + "/" + $"Task{taskID.x}-{taskID.y}" + "/" + ETranslateType.TaskTargetInfo.ToString() + "/" + (targetIndex + 1).ToString()), targetValue, targetWaves);
    }

}

[LabelText("名字的解释")]
public class DefeatPirateBoat : TaskTarget
{
    public override void AddDelegate()
    {
        base.AddDelegate();
        PirateBoat.OnPirateBoatDefeat += OnPirateBoatDefeat;
    }
    public override void RemoveDelegate()
    {
        base.RemoveDelegate();
        PirateBoat.OnPirateBoatDefeat -= OnPirateBoatDefeat;
    }
    public void OnPirateBoatDefeat()
    {
        TargetProgress++;
    }
}

[LabelText("名字的解释")]
public class DefeatSet : TaskTarget
{
    public override void AddDelegate()
    {
        base.AddDelegate();
        Set.OnSetDefeat += OnSetDefeat;
    }
    public override void RemoveDelegate()
    {
        base.RemoveDelegate();
        Set.OnSetDefeat -= OnSetDefeat;
    }
    public void OnSetDefeat()
    {
        TargetProgress++;
    }
}


[LabelText("击杀敌怪的次数")]
public class ClearInfinityWaveTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        // Handlers are attached only during infinity missions; otherwise the method returns
        // without subscribing.
        if (GameManager.Instance.SceneManager_TD == null || GameManager.Instance.SceneManager_TD.MissionType != EMissionType.infinity)
        {
            return;
        }
        WaveManager.Instance.OnClearEnemyOfWave += OnClearIfntWave;
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD == null || GameManager.Instance.SceneManager_TD.MissionType != EMissionType.infinity)
        {
            return;
        }
        WaveManager.Instance.OnClearEnemyOfWave -= OnClearIfntWave;
    }
    void OnClearIfntWave(int waveId)
    {
        TargetProgress++;
    }

}


[LabelText("无尽模式中无漏怪完成的波数")]
public class ClearInfinityWaveNoLeakEnemy : TaskTarget
{
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD == null || GameManager.Instance.SceneManager_TD.MissionType != EMissionType.infinity)
        {
            return;
        }
        WaveManager.Instance.OnClearEnemyOfWave += OnClearIfntWave;
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD == null || GameManager.Instance.SceneManager_TD.MissionType != EMissionType.infinity)
        {
            return;
        }
        WaveManager.Instance.OnClearEnemyOfWave -= OnClearIfntWave;
    }
    void OnClearIfntWave(int waveId)
    {
        // Only a wave finished with an empty leak list can move progress; clearing wave 5 cleanly
        // sets 5, and a later clean wave 3 leaves it at 5.
        if (HomeBaseController.Instance.LeakEnemy.Count <= 0)
        {
            if(waveId > TargetProgress)
            {
                TargetProgress = waveId;
            }
        }
    }

}
