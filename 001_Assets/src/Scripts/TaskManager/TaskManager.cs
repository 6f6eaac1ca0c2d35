/*
 * Tracks the game's tasks: leveled progress tasks in allTasks, main-line tasks in
 * mainTaskProgress, and a rotating set of daily tasks. Each task owns TaskTarget objects.
 * Assigning a task subscribes its handlers to those targets and lets each target hook the game
 * events it counts; unassigning undoes both. On Start the manager swaps in each task's saved
 * state, assigns the whole level holding the first unfinished unlocked task plus any open
 * main-line tasks, then refreshes daily tasks once the stored UTC date has passed. Target progress
 * and achievement save through GameManager, and rewards are claimed through GetRewards.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using SM.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

/// <summary>
/// Task categories; DailyTask is passed to SdkManager.Player.Exist to decide whether a daily
/// refresh may run.
/// </summary>
public enum ETaskType
{
    ProgressTask,
    DailyTask,
}
/// <summary>
/// Scene singleton reached through Instance by tasks and callers. Odin serialization lets the
/// jagged allTasks array and the dictionary be edited in the inspector.
/// </summary>
public class TaskManager : SerializedMonoBehaviour
{


    #region Task
    /// <summary>
    /// A progress or main-line task with ID (level, index). Its three flags record whether it is
    /// unlocked, whether every target is met, and whether its rewards were claimed.
    /// </summary>
    public class Task
    {
        public Vector2Int ID;
        public bool bShowNewTaskIndicator = true;
        public bool bUnlocked = false;

        public bool bGotRewards = false;

        public bool bAchieved = false;

        /// <summary>
        /// Setting true through this property also assigns the task at once, so the bUnlocked field
        /// is written directly where assignment must wait. Setting false does not unassign it.
        /// </summary>
        public bool BUnlocked
        {
            get
            {
                return bUnlocked;
            }
            set
            {
                bUnlocked = value;
                if (bUnlocked)
                {
                    TaskManager.Instance.AssignTask(this);
                }
            }
        }


        /// <summary>
        /// Every entry must be non-null, since OnAssign and OnUnassign touch each one.
        /// </summary>
        public TaskTarget[] targets = new TaskTarget[1];

        public PermanentReward[] rewards = new PermanentReward[1];

        /// <summary>
        /// A target not yet met hooks its game events through AddDelegate. One already met fires
        /// OnTargetAchieve straight away instead, so a task whose targets were all met when loaded
        /// completes and unassigns itself during assignment.
        /// </summary>
        public void OnAssign()
        {
            foreach (TaskTarget t in targets)
            {
                t.OnTargetAchieve += OnTargetAchieve;
                t.OnTargetProgress += OnTargetProgress;
                if (t.IsTargetAchieve() == false)
                {
                    t.AddDelegate();
                }
                else
                {
                    t.OnTargetAchieve?.Invoke();
                }
            }
        }

        /// <summary>
        /// Reverses OnAssign for every target; removing a handler that was never added is harmless
        /// for C# delegates.
        /// </summary>
        public void OnUnassign()
        {
            foreach (TaskTarget t in targets)
            {
                t.OnTargetAchieve -= OnTargetAchieve;
                t.OnTargetProgress -= OnTargetProgress;
                t.RemoveDelegate();
            }
        }



        //Get Rewards
        public void GetRewards(Action success = null, Action error = null)
        {
            // Claims every reward in turn and passes error to each. Only the last reward's
            // callback finishes the claim: with three rewards, the callbacks for index 0 and 1
            // return early, and index 2 sets bGotRewards, saves and calls success.
            for (int i = 0; i < rewards.Length; i++)
            {
                // A per-iteration copy, because the for variable i is shared across iterations and
                // a deferred callback would otherwise read its final value.
                var index = i;
                Debug.Log("reward"+rewards[index].GetType());
                rewards[i].GetReward(() => {
                    if (index < rewards.Length - 1)
                    {
                        return;
                    }
                    Debug.Log("success reward"+rewards[index].GetType());
                    bGotRewards = true;
                    GameManager.Instance.SaveTask(ID);
                    success?.Invoke();
                },error);
            }

        }


        private void OnTargetProgress()
        {
            GameManager.Instance.SaveTask(ID);
        }

        /// <summary>
        /// Runs whenever any target reports being met. The task counts as achieved only when every
        /// target is met; it then stops listening and saves. If any target is still short,
        /// bAchieved is set back to false.
        /// </summary>
        private void OnTargetAchieve()
        {
            foreach (TaskTarget t in targets)
            {
                if (t.IsTargetAchieve() == false)
                {
                    bAchieved = false;
                    return;
                }
            }
            bAchieved = true;
            TaskManager.Instance.UnassignTask(this);
            GameManager.Instance.SaveTask(ID);

        }

        #region Localization

        public string GetName()
        {
            // The term key is Task/Task{x}-{y}/TaskName; for example, ID (2,3) gives
            // Task/Task2-3/TaskName.
            return LocalizationManager.GetTermTranslation(ETranslateType.Task.ToString() + "/Task" + ID.x + "-" + ID.y + "/" + ETranslateType.TaskName.ToString());
        }
        #endregion


    }


    #endregion

    public static TaskManager Instance;

    void Awake()
    {
        // A later instance wins: the earlier one's GameObject is destroyed, and its OnDestroy
        // unassigns that instance's tasks.
        if (Instance)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }

    /// <summary>
    /// A task with ID (x,y) is expected at allTasks[x-1][y-1]. GetTask relies on this for its fast
    /// lookup, and Start replaces the entries with loaded copies.
    /// </summary>
    [Tooltip("first array for tasks' level, second array for tasks' index")]
    public Task[][] allTasks;


    /// <summary>
    /// GetTask uses these for IDs with x &lt;= 0, taking y as the array index.
    /// </summary>
    public Task[] mainTaskProgress;


    /// <summary>
    /// Tasks whose handlers are currently subscribed; AssignTask keeps the references unique.
    /// </summary>
    public List<Task> assignedTaskList = new List<Task>();

    /// <summary>
    /// Daily tasks currently on offer; replacing one by index keeps its position.
    /// </summary>
    public List<DailyTask> assignedDailyTaskList = new List<DailyTask>();


    /// <summary>
    /// Raised after a daily task's reward claim succeeds.
    /// </summary>
    [HideInInspector]
    public UnityAction OnDailyTaskGetReward;

    public int dailyTaskPhase
    {
        get
        {
            // The phase comes from the x part of the highest encounter advance reached.
            return GetDailyTaskPhase(AdvanceManager.maxEncounterAdvanceLv.Value.x);
        }
    }



    /// <summary>
    /// Read in list order as phase thresholds by GetDailyTaskPhase, and also as the encounter
    /// limits for phase 2 onward.
    /// </summary>
    public List<int> phaseOfEncounterAdv;

    public int lowestEncounterAdvance = 0;

    public int DailyTaskEncounterLimit
    {
        get
        {
            // With phaseOfEncounterAdv = [10, 20]: phase 1 gives lowestEncounterAdvance, phase 2
            // gives 10, phase 3 gives 20, and phase 4 is out of range so it falls back to the last
            // entry, 20.
            if (dailyTaskPhase <= 1)
            {
                return lowestEncounterAdvance;
            }
            if (dailyTaskPhase - 2 < phaseOfEncounterAdv.Count)
            {
                return phaseOfEncounterAdv[dailyTaskPhase - 2];
            }
            return phaseOfEncounterAdv.Last();
        }
    }


    /// <summary>
    /// Candidate daily tasks grouped by kind; GetRandomDailyTask draws from here.
    /// </summary>
    public Dictionary<EDailyTaskId, List<DailyTask>> dailyTasksInfo = new Dictionary<EDailyTaskId, List<DailyTask>>();

    /// <summary>
    /// A single refresh adds at most one task toward this cap.
    /// </summary>
    public int maxDailyTaskNum = 3;

    /// <summary>
    /// UTC date of the last daily refresh. The default DateTime is earlier than any real date, so
    /// the first Start refreshes.
    /// </summary>
    public InstantlySaveLoadValue<DateTime> dailyTaskDateTime = new InstantlySaveLoadValue<DateTime>("DailyTaskDate", new DateTime());
    public InstantlySaveLoadValue<int> dailyProgressFinishCount = new InstantlySaveLoadValue<int>("dailyProgressFinishCount", 0);

    /// <summary>
    /// IDs listed here get their flags forced to achieved but unclaimed in Start, just before
    /// assignment.
    /// </summary>
    public List<Vector2Int> taskToReset = new List<Vector2Int>();//avoid save/load archive

    public List<Sprite> rewardImgs;



    /// <summary>
    /// Editor-time check that logs an error for each repeated task ID in allTasks; null levels and
    /// entries are skipped, and mainTaskProgress is not checked.
    /// </summary>
    private void OnValidate()
    {
        //任务ID不可以重复
        HashSet<Vector2Int> idSet = new HashSet<Vector2Int>();
        if(allTasks == null)
        {
            return;
        }
        for (int i = 0; i < allTasks.Length; i++)
        {
            if (allTasks[i] != null)
            {
                for (int j = 0; j < allTasks[i].Length; j++)
                {
                    if (allTasks[i][j] != null)
                    {
                        Vector2Int ID = allTasks[i][j].ID;
                        if (idSet.Contains(ID))
                        {
                            Debug.LogError($"Already has id: {ID.x}-{ID.y}");
                        }
                        else
                        {
                            idSet.Add(ID);
                        }
                    }

                }
            }

        }


    }

    /// <summary>
    /// Returns the 1-based position of the first threshold above encounterAdv. With thresholds [10,
    /// 20] and totalEncounterAdvance 30: 5 gives 1, 15 gives 2, 25 gives 3, and 29 gives 4, because
    /// it is not below 29.
    /// </summary>
    public static int GetDailyTaskPhase(int encounterAdv)
    {
        int order = 1;
        foreach (int maxcount in Instance.phaseOfEncounterAdv)
        {
            if (encounterAdv < maxcount)
            {
                return order;
            }
            order++;
        }
        if (encounterAdv < (AdvanceManager.Instance.totalEncounterAdvance - 1))
        {
            return order;
        }
        return order + 1;
    }

    private void Check()
    {
        foreach(Task[] lvTasks in allTasks)
        {
            foreach(Task task in lvTasks)
            {
                // The cast of FirstOrDefault's result is null when a task has no UnlockTask
                // reward, so those tasks print nothing.
                UnlockTask rwd = (UnlockTask)task.rewards.FirstOrDefault((PermanentReward r) => { return r is UnlockTask; });
                if(rwd != null)
                {
                    foreach(Vector2Int id in rwd.taskIDList)
                    {
                        print(id);
                    }
                }
            }
        }
    }

    #region Stroge Cache
    // Task cache
    private static Dictionary<Vector2Int, Task> taskSavedateCache;
    /// <summary>
    /// Created on first access and static, so it outlives a scene's manager until Logout clears it.
    /// Start takes a task from here when present instead of calling GameManager.LoadTask.
    /// </summary>
    public static Dictionary<Vector2Int, Task> TaskSavedateCache
    {
        get
        {
            if (taskSavedateCache == null)
            {
                taskSavedateCache = new Dictionary<Vector2Int, Task>();
            }
            return taskSavedateCache;
        }
    }
    #endregion


    /// <summary>
    /// Load save date assign unlocked tasks;
    /// </summary>
    private void Start()
    {

        // Whether the previously visited task was rewarded. It is not reset per level, so the last
        // task visited in one level can unlock the first task of the next.
        bool lastTaskGotRewards = false;

        //遍历所有tasks,分配AssignTasks
        foreach (Task[] lvTasks in allTasks)
        {
            for (int i = 0; i < lvTasks.Length; i++)
            {

                // The loaded copy replaces the inspector entry, so later code and GetTask see the
                // saved state.
                if (TaskSavedateCache.ContainsKey(lvTasks[i].ID) == false)
                {
                    lvTasks[i] = GameManager.Instance.LoadTask(lvTasks[i].ID);
                }
                else
                {

                    lvTasks[i] = TaskSavedateCache[lvTasks[i].ID];
                }

                var task = lvTasks[i];


                //保存Task, 将每个等级任务第一个解锁保持
                if (task.bUnlocked == false && lastTaskGotRewards == true)
                {
                    // The field is set rather than BUnlocked so the task is not assigned here; the
                    // branch below decides assignment.
                    task.bUnlocked = true;
                    GameManager.Instance.SaveTask(task.ID);
                }
                lastTaskGotRewards = task.bGotRewards;

                //若解锁，已达成但未领取奖励，else检查其后续任务
                if (task.BUnlocked)
                {
                    // Tasks that are both achieved and claimed are skipped. The first unlocked
                    // task that is not causes its whole level to be assigned, then the loop moves
                    // on to the next level.
                    if (task.bAchieved && task.bGotRewards)
                    {
                        continue;
                    }
                    else
                    {
                        // Every task of this level is reloaded and assigned, locked and finished
                        // ones included. A task whose targets are all met unassigns itself again
                        // inside AssignTask.
                        for (int j = 0; j < lvTasks.Length; j++)
                        {
                            if (TaskSavedateCache.ContainsKey(lvTasks[j].ID) == false)
                            {
                                lvTasks[j] = GameManager.Instance.LoadTask(lvTasks[j].ID);
                            }
                            else
                            {

                                lvTasks[j] = TaskSavedateCache[lvTasks[j].ID];
                            }

                            var t = lvTasks[j];

                            //针对特定任务重置
                            if (taskToReset.Contains(t.ID))
                            {
                                // The forced flags are not saved at this point.
                                t.bUnlocked = true;
                                t.bAchieved = true;
                                t.bGotRewards = false;
                            }
                            AssignTask(t);
                        }
                        break;
                    }
                }

            }
        }


        //主线任务进度
        for (int i = 0; i < mainTaskProgress.Length; i++)
        {

            if (TaskSavedateCache.ContainsKey(mainTaskProgress[i].ID) == false)
            {
                mainTaskProgress[i] = GameManager.Instance.LoadTask(mainTaskProgress[i].ID);
            }
            else
            {

                mainTaskProgress[i] = TaskSavedateCache[mainTaskProgress[i].ID];
            }

            // Only unlocked tasks with neither flag set are assigned. A listed reset ID is forced
            // to achieved-unclaimed before its assignment.
            var task = mainTaskProgress[i];

            //只检查解锁任务，每个主线任务都无后置奖励
            if(task.BUnlocked && task.bAchieved == false && task.bGotRewards == false)
            {
                //针对特定任务重置
                if (taskToReset.Contains(task.ID))
                {
                    task.bUnlocked = true;
                    task.bAchieved = true;
                    task.bGotRewards = false;
                }
                AssignTask(task);
            }

        }


        //daily tasks
        GameManager.Instance.LoadAssignedDailyTasks();
        // Runs when the current UTC date is later than the stored one. The refresh comes before
        // the loop below so that a newly added daily task also gets assigned.
        if (NtpEx.UtcNow.Date > dailyTaskDateTime.Value)
        {
            RefreshDailyTask();
        }

        foreach (DailyTask task in assignedDailyTaskList)
        {
            // Claimed daily tasks stay in the list but get no handlers.
            if (task.bGotRewards == false)
                task.OnAssign();

        }
    }

    private void OnDestroy()
    {
        // Unsubscribes the progress tasks of this instance so their targets stop listening; daily
        // tasks are left as they are.
        ClearAssignedTasks();
    }




    public Task GetTask(Vector2Int id)
    {
        //主线任务ID为0
        if (id.x <= 0)
        {
            return mainTaskProgress[id.y];
        }

        //先根据任务索引检查
        if (allTasks.Length > id.x - 1 && allTasks[id.x - 1].Length > id.y - 1)
        {
            Task t = allTasks[id.x - 1][id.y - 1];
            //确认下索引和ID一致（数据文件中顺序未修改）
            if (t.ID == id)
            {
                return t;
            }
        }
        //索引不一致或无法索引的话，遍历任务
        {
            foreach (Task[] lvTasks in allTasks)
            {
                foreach (Task t in lvTasks)
                {
                    if (t.ID == id)
                    {
                        return t;
                    }
                }
            }
        }

        return null;
    }


    public bool IsTaskAssigned(Task task)
    {
        // Matches by reference first, then by ID, so a reloaded copy with the same ID also counts
        // as assigned.
        if (assignedTaskList.Contains(task))
        {
            return true;
        }


        foreach (Task t in assignedTaskList)
        {
            if (t.ID == task.ID)
            {
                return true;
            }
        }

        return false;
    }

    public void AssignTask(Task task)
    {
        // The reference check stops handlers from being subscribed twice to the same task object.
        if (assignedTaskList.Contains(task))
        {
            return;
        }
        assignedTaskList.Add(task);
        task.OnAssign();
    }

    public void UnassignTask(Task task)
    {
        // Removing a task that is not in the list does nothing, but OnUnassign still runs.
        assignedTaskList.Remove(task);
        task.OnUnassign();
    }

    



    #region Daily Task
    public void RefreshDailyTask()
    {
        // Without daily-task access this returns before the date is stamped, so every Start tries
        // again.
        if (SdkManager.Player.Exist(ETaskType.DailyTask) == false)
        {
            return;
        }
        var tuple = AdvanceManager.maxEncounterAdvanceLv.Value;
        int encounterAdvance = tuple.x;


        // Iterates backwards because claimed tasks are removed during the loop.
        for (int i = assignedDailyTaskList.Count - 1; i >= 0; i--)
        {
            if (assignedDailyTaskList[i].bGotRewards)
            {
                UnassignDailyTask(assignedDailyTaskList[i]);
            }
            else if (assignedDailyTaskList[i].bAchieved)
            {
                assignedDailyTaskList[i].refreshCount = -1;
                //no cost to refresh
            }
            else
            {
                // Unfinished tasks start the day at a refresh count of 0, and each manual swap
                // adds one.
                assignedDailyTaskList[i].refreshCount = 0;
            }

        }

        // Only one task is added per refresh even when several slots are free; for example, with a
        // cap of 3 and one task left, the list grows to 2.
        if (assignedDailyTaskList.Count < maxDailyTaskNum)
        {

            DailyTask newTask = GetRandomDailyTask(dailyTaskPhase, 1).RandomItem();

            //首发作弊 
            if (newTask.dailyTaskId == EDailyTaskId.closeToTeam)
            {
                // Sets a random team other than none on the first target, which must be of the
                // matching target type.
                ETeamId cheatTeamId = TeamManager.Instance.TeamInfoDict.Keys.Where(t => {
                    return t != ETeamId.none;
                }).ToList().RandomItem();
                var target = newTask.targets[0] as ClearEncounterTgtTimesWithCertainTeam;

                target.teamId = cheatTeamId;

            }

            if(newTask.dailyTaskId == EDailyTaskId.closeToTeamIfnt)
            {
                ETeamId cheatTeamId = TeamManager.Instance.TeamInfoDict.Keys.Where(t => { return t != ETeamId.none; }).ToList().RandomItem();
                var target = newTask.targets[0] as ClearIfntWaveTgtTimesWithCertainTeam;

                target.teamId = cheatTeamId;
            }

            assignedDailyTaskList.Add(newTask);
        }

        GameManager.Instance.SaveAssignedDailyTasks();
        // Stamps today's UTC date, so Start skips the refresh until the date changes.
        dailyTaskDateTime.Value = NtpEx.UtcNow.Date;
    }


    /// <summary>
    /// Skips every kind already in the assigned list, so a kind is offered at most once. Of the
    /// rest, each task whose phase array contains taskPhase becomes a candidate, and num of them
    /// are drawn at random.
    /// </summary>
    public List<DailyTask> GetRandomDailyTask(int taskPhase, int num)
    {
        List<DailyTask> result = new List<DailyTask>();

        //一种任务最多出一个
        foreach (var info in dailyTasksInfo)
        {
            if (assignedDailyTaskList.Find(tsk => tsk.dailyTaskId == info.Key) != null)
            {
                continue;
            }

            foreach (var t in info.Value)
            {
                if (t.phase.Contains(taskPhase))
                {
                    result.AddNew(t);
                }
            }
        }

        return result.RandomItems(num);
    }
    public void UnassignDailyTask(DailyTask task)
    {
        assignedDailyTaskList.Remove(task);
        task.OnUnassign();
    }


    public void RefreshDailyTask(int index)
    {
        // Swaps the daily task at index for a freshly drawn one.
        var task = assignedDailyTaskList[index];

        DailyTask newTask = null;
        // Draws up to 99 times, stopping at the first non-null task of another kind. If the final
        // draw is still null, nothing changes.
        for (int i = 0; i < 99; ++i)
        {
            newTask = GetRandomDailyTask(dailyTaskPhase, 1).RandomItem();
            if (newTask != null && newTask.dailyTaskId != task.dailyTaskId)
            {
                break;
            }
        }
        if (newTask == null)
        {
            return;
        }
        //首发作弊 
            if (newTask.dailyTaskId == EDailyTaskId.closeToTeam)
            {
                ETeamId cheatTeamId = TeamManager.Instance.TeamInfoDict.Keys.Where(t => {
                    return t != ETeamId.none;
                }).ToList().RandomItem();
                var target = newTask.targets[0] as ClearEncounterTgtTimesWithCertainTeam;

                target.teamId = cheatTeamId;

            }

            if(newTask.dailyTaskId == EDailyTaskId.closeToTeamIfnt)
            {
                ETeamId cheatTeamId = TeamManager.Instance.TeamInfoDict.Keys.Where(t => { return t != ETeamId.none; }).ToList().RandomItem();
                var target = newTask.targets[0] as ClearIfntWaveTgtTimesWithCertainTeam;

                target.teamId = cheatTeamId;
            }

        // The replacement inherits the count plus one: an achieved task set to -1 swaps at 0, and
        // an unfinished task at 0 swaps at 1.
        newTask.refreshCount = task.refreshCount;
        newTask.refreshCount++;

        // The new task takes the old one's slot, and the old one is then removed and unsubscribed.
        // The new task is not assigned here.
        assignedDailyTaskList.Insert(assignedDailyTaskList.IndexOf(task), newTask);
        UnassignDailyTask(task);
    }
    #endregion

    public void ClearAssignedTasks()
    {
        // Unsubscribes every assigned progress task before emptying the list.
        foreach (Task item in assignedTaskList)
        {
            item.OnUnassign();
        }

        assignedTaskList.Clear();
    }

    public void ClearAssignedDailyTasks()
    {
        // Same as ClearAssignedTasks for daily tasks, subject to DailyTask.OnUnassign's own
        // conditions.
        foreach (DailyTask item in assignedDailyTaskList)
        {
            item.OnUnassign();
        }

        assignedDailyTaskList.Clear();
    }

    #region Daily Task

    /// <summary>
    /// A daily task of one kind. It is offered only in the phases listed in phase and pays a single
    /// item reward.
    /// </summary>
    public class DailyTask
    {
        public EDailyTaskId dailyTaskId;

        public TaskTarget[] targets = new TaskTarget[1];

        public bool bGotRewards = false;

        public bool bAchieved = false;

        public int[] phase;

        public ItemReward itemReward;

        /// <summary>
        /// Set by RefreshDailyTask: -1 for achieved but unclaimed tasks, 0 for unfinished ones, and
        /// raised by one for each manual swap.
        /// </summary>
        public int refreshCount = 0;


        public void SetDoubleReward(bool value)
        {
            itemReward.doubleReward = value;
        }

        public void OnAssign()
        {
            // Outside a tower-defense scene nothing is subscribed. Unlike Task.OnAssign, targets
            // that are already met do not fire here.
            if (GameManager.Instance.SceneManager_TD == null)
            {
                return;
            }

            foreach (TaskTarget t in targets)
            {
                t.OnTargetAchieve += OnTargetAchieve;
                t.OnTargetProgress += OnTargetProgress;
                if (t.IsTargetAchieve() == false)
                {
                    t.AddDelegate();
                }
            }

        }

        public void OnUnassign()
        {
            SceneManagerTowerDefense sceneManager = GameManager.Instance.SceneManager_TD;
            // Unsubscribes only inside a tower-defense scene, and only in infinity missions or in
            // encounter missions whose selected advance falls in one of this task's phases;
            // otherwise the handlers stay.
            if (sceneManager == null)
            {
                return;
            }
            int missionLv = AdvanceManager.Instance.selectedEncounterAdvance.Value;
            var missionType = sceneManager.MissionType;
            if (missionType != EMissionType.encounter || !phase.Contains(TaskManager.GetDailyTaskPhase(missionLv)))
            {
                if (missionType != EMissionType.infinity)
                    return;
            }

            foreach (TaskTarget t in targets)
            {
                t.OnTargetAchieve -= OnTargetAchieve;
                t.OnTargetProgress -= OnTargetProgress;
                t.RemoveDelegate();
            }
        }
        //Get Rewards
        public void GetRewards(Action success = null,Action error = null)
        {
            // The task is marked claimed only on success, and the list is not saved here.
            itemReward.GetReward(() => {
                bGotRewards = true;
                TaskManager.Instance.OnDailyTaskGetReward?.Invoke();
                success?.Invoke();
                }, error);
        }


        private void OnTargetProgress()
        {
            // Any progress change saves the whole assigned daily list.
            GameManager.Instance.SaveAssignedDailyTasks();
        }

        private void OnTargetAchieve()
        {
            // Achieved only when every target is met; unlike Task, the daily task stays assigned.
            foreach (TaskTarget t in targets)
            {
                if (t.IsTargetAchieve() == false)
                {
                    bAchieved = false;
                    return;
                }
            }
            bAchieved = true;
            GameManager.Instance.SaveAssignedDailyTasks();

        }
    }

    #endregion


    #region localization
    public string GetTaskName(Task task)
    {
        // Builds the same term key as Task.GetName but translates it through GetTranslation.
        int min = task.ID.x;
        int max = task.ID.y;
        return LocalizationManager.GetTranslation(ETranslateType.Task.ToString() + "/" + "Task" + min + "-" + max + "/" + ETranslateType.TaskName.ToString());
    }

    public string GetTaskInfo(Task task)
    {

        int min = task.ID.x;
        int max = task.ID.y;
        // Same key scheme as GetTaskName, ending in TaskInfo instead.
        return LocalizationManager.GetTranslation(ETranslateType.Task.ToString() + "/" + "Task" + min + "-" + max + "/" + ETranslateType.TaskInfo.ToString());

    }
    #endregion
    public static void Logout()
    {
        // Drops all cached tasks; the null check covers a cache that was never created.
        taskSavedateCache?.Clear();
    }
}
