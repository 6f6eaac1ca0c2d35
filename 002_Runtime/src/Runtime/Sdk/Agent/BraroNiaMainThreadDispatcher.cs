/*
 * Lets any thread queue actions to run on Unity's main thread. ExecuteUpdate adds to whichever of
 * two static buffers is current. Each Update switches the current buffer, moves the old buffer's
 * actions into ExecutionQueue and runs them, logging exceptions so one failing action does not
 * stop the rest. All queues are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace CoreKit.Sdk.Agent
{
    /// <summary>
    /// This class ensures that functions are ran in Unity's main thread
    /// </summary>
    public class BraroNiaMainThreadDispatcher : MonoBehaviour
    {
        /// <summary>
        /// Set on the first Update and never reset; with MainThreadId, it tells ExecuteUpdate when
        /// the caller is on the main thread.
        /// </summary>
        private static bool                NoUpdate     = false;
        private static List<Action>        UpdateQueue1 = new List<Action>();
        private static List<Action>        UpdateQueue2 = new List<Action>();
        private static List<Action>        CurrentQueue = null;
        private static List<Action>        ExecutionQueue = new List<Action>();
        private static int                 MainThreadId = -1;

        public void ExecuteUpdate(Action action)
        {
            // On the main thread, pending actions run first; the new action still waits for the
            // next Update.
            if (NoUpdate && Thread.CurrentThread.ManagedThreadId == MainThreadId) Update();

            if (CurrentQueue == null) CurrentQueue = UpdateQueue1;

            // The lock lets other threads add to this buffer while Update drains the other one.
            lock (CurrentQueue)
            {
                CurrentQueue.Add(action);
            }
        }

        // Update is called once per frame
        private void Update()
        {
            NoUpdate = true;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;

            if (CurrentQueue == null) return;

            if (CurrentQueue == UpdateQueue2)
            {
                CurrentQueue = UpdateQueue1;

                lock (UpdateQueue2)
                {
                    foreach (var action in UpdateQueue2)
                    {
                        ExecutionQueue.Add(action);
                    }

                    UpdateQueue2.Clear();
                }
            }
            else
            {
                CurrentQueue = UpdateQueue2;

                lock (UpdateQueue1)
                {
                    foreach (var action in UpdateQueue1)
                    {
                        ExecutionQueue.Add(action);
                    }

                    UpdateQueue1.Clear();
                }
            }

            if (ExecutionQueue.Count > 0)
            {
                // Copied and cleared before running, because an action that calls ExecuteUpdate on
                // the main thread re-enters Update, which refills ExecutionQueue.
                var actions = ExecutionQueue.ToArray();
                ExecutionQueue.Clear();

                foreach (var action in actions)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
