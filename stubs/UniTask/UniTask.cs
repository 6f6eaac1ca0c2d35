// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTask.WaitUntil polls its condition once a frame on a
// hidden runner; an AsyncOperation can be awaited (done when its completed event fires).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update = 5 }

    public readonly struct UniTask
    {
        readonly Task task;
        internal UniTask(Task task) { this.task = task; }

        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        /// <summary>Completes on the first frame after now on which predicate is true.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => new UniTask(UniTaskRunner.Add(predicate, cancellationToken));
    }

    internal class UniTaskRunner : MonoBehaviour
    {
        sealed class Wait { public Func<bool> predicate; public TaskCompletionSource<bool> tcs; public CancellationToken ct; }

        static UniTaskRunner instance;
        static readonly List<Wait> waits = new List<Wait>();

        internal static Task Add(Func<bool> predicate, CancellationToken ct)
        {
            if (instance == null)
            {
                var go = new GameObject("UniTaskPlayerLoopRunner");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<UniTaskRunner>();
            }
            // A token that is already cancelled is noticed only on the runner's next Update here;
            // UniTask checks it at the call and returns a cancelled task at once.
            var w = new Wait { predicate = predicate, tcs = new TaskCompletionSource<bool>(), ct = ct };
            lock (waits) waits.Add(w);
            return w.tcs.Task;
        }

        void Update()
        {
            Wait[] now;
            lock (waits) now = waits.ToArray();
            foreach (var w in now)
            {
                bool done;
                try
                {
                    if (w.ct.IsCancellationRequested) { w.tcs.TrySetCanceled(w.ct); done = true; }
                    else done = w.predicate() && w.tcs.TrySetResult(true);
                }
                catch (Exception e) { w.tcs.TrySetException(e); done = true; }
                if (done) lock (waits) waits.Remove(w);
            }
        }
    }

    public static class UnityAsyncExtensions
    {
        public static TaskAwaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            if (asyncOperation == null) throw new ArgumentNullException(nameof(asyncOperation));
            var tcs = new TaskCompletionSource<bool>();
            asyncOperation.completed += _ => tcs.TrySetResult(true);
            return ((Task)tcs.Task).GetAwaiter();
        }
    }
}
