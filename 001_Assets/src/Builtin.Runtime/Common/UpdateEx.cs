/*
 * Runs actions on a later frame or after a delay. Each call adds a Job to the list for its update
 * phase. A DontDestroyOnLoad UpdateExDriver, created on demand, ticks each phase from Update,
 * LateUpdate and FixedUpdate, and after the Default phase it also drives SingletonContainer.
 */
using System;
using System.Collections.Generic;
using Builtin.Common;
using UnityEngine;

/// <summary>
/// 帧调度: 下一帧执行 / 延时执行, 由隐藏的 MonoBehaviour 在 Update / LateUpdate / FixedUpdate 中驱动.
/// </summary>
public static class UpdateEx
{
    public enum UpdateType
    {
        Default,
        Late,
        Fixed,
    }

    public enum TimeType
    {
        /// <summary>受 Time.timeScale 影响</summary>
        Default,
        /// <summary>不受 Time.timeScale 影响</summary>
        Unscaled,
    }

    public enum InstanceType
    {
        Default,
    }

    private class Job
    {
        public Action action;
        public TimeType timeType;
        /// <summary>
        /// The frame a job was queued in; no job runs in that same frame, not even DelayRun(0).
        /// </summary>
        public int frame;
        public float time;
        public bool nextFrame;
    }

    private static readonly Dictionary<UpdateType, List<Job>> Jobs = new Dictionary<UpdateType, List<Job>>
    {
        { UpdateType.Default, new List<Job>() },
        { UpdateType.Late, new List<Job>() },
        { UpdateType.Fixed, new List<Job>() },
    };

    private static UpdateExDriver _driver;

    private static float Now(TimeType timeType) =>
        timeType == TimeType.Unscaled ? Time.unscaledTime : Time.time;

    internal static void EnsureDriver()
    {
        // Unity's bool check also treats a destroyed driver as missing, so a new one is created.
        if (_driver) return;
        var go = new GameObject("[UpdateEx]");
        UnityEngine.Object.DontDestroyOnLoad(go);
        _driver = go.AddComponent<UpdateExDriver>();
    }

    /// <summary>下一帧执行</summary>
    public static void NextFrameRun(Action action, UpdateType updateType = UpdateType.Default,
        TimeType timeType = TimeType.Default, InstanceType instanceType = InstanceType.Default)
    {
        if (action == null) return;
        EnsureDriver();
        Jobs[updateType].Add(new Job { action = action, timeType = timeType, frame = Time.frameCount, nextFrame = true });
    }

    /// <summary>延时 delay 秒后执行</summary>
    public static void DelayRun(float delay, Action action, UpdateType updateType = UpdateType.Default,
        TimeType timeType = TimeType.Default, InstanceType instanceType = InstanceType.Default)
    {
        if (action == null) return;
        EnsureDriver();
        Jobs[updateType].Add(new Job { action = action, timeType = timeType, frame = Time.frameCount, time = Now(timeType) + delay });
    }

    /// <summary>延时 delay 秒后执行</summary>
    public static void DelayRun(this float delay, Action action)
    {
        // For example, 2f.DelayRun(action) runs in the Default phase after 2 s of scaled time.
        DelayRun(delay, action, UpdateType.Default);
    }

    internal static void Tick(UpdateType updateType)
    {
        var list = Jobs[updateType];
        if (list.Count == 0) return;
        var due = new List<Job>();
        for (var i = 0; i < list.Count; i++)
        {
            var job = list[i];
            // Next-frame jobs wait only for the frame to advance; delayed jobs also need their
            // clock to reach the target. For example, DelayRun(2) at time 10, frame 50 runs on the
            // first tick with frame at least 51 and time at least 12.
            var ready = job.nextFrame
                ? Time.frameCount > job.frame
                : Time.frameCount > job.frame && Now(job.timeType) >= job.time;
            if (!ready) continue;
            due.Add(job);
            // Stepping i back keeps the scan from skipping the element that shifts into the
            // removed slot.
            list.RemoveAt(i--);
        }

        // Due jobs run after the scan, so jobs they queue wait at least one more frame. Each
        // failure is logged and the rest still run.
        foreach (var job in due)
        {
            try
            {
                job.action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

/// <summary>UpdateEx 与 SingletonClass 的帧驱动</summary>
public class UpdateExDriver : MonoBehaviour
{
    private void Update()
    {
        UpdateEx.Tick(UpdateEx.UpdateType.Default);
        // Singletons update after this frame's Default-phase jobs.
        SingletonContainer.instance.Update();
    }

    private void LateUpdate()
    {
        UpdateEx.Tick(UpdateEx.UpdateType.Late);
    }

    private void FixedUpdate()
    {
        UpdateEx.Tick(UpdateEx.UpdateType.Fixed);
    }
}
