// Stand-in for More Effective Coroutines (MEC, Trinary Software): Timing runs IEnumerator<float>
// coroutines per segment on a hidden "Timing Controller" object. A yielded float is the segment's
// LocalTime to resume at (-Infinity: next frame); NaN means a wait set by WaitUntilTrue/False/Done.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>
    /// Only these five segments exist in this stub, while MEC's Segment also offers EditorUpdate,
    /// EditorSlowUpdate, EndOfFrame and ManualTimeframe, so code that names those will not compile
    /// against it.
    /// </summary>
    public enum Segment { Invalid = -1, Update, FixedUpdate, LateUpdate, SlowUpdate, RealtimeUpdate }

    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        readonly int key;
        internal CoroutineHandle(int key) { this.key = key; }
        internal int Key => key;

        public bool IsValid => key != 0;
        /// <summary>True while the coroutine exists (paused ones included).</summary>
        public bool IsRunning => key != 0 && Timing.Find(key) != null;
        public bool IsAliveAndPaused => Timing.IsAliveAndPaused(this);

        /// <summary>Runs action once this coroutine has ended (killed or finished).</summary>
        public CoroutineHandle OnDestroy(Action action, Segment segment = Segment.Update)
        {
            var self = this;
            return Timing.RunCoroutine(AfterEnd(self, action), segment);
        }

        static IEnumerator<float> AfterEnd(CoroutineHandle h, Action action)
        {
            while (h.IsRunning) yield return Timing.WaitForOneFrame;
            action?.Invoke();
        }

        public bool Equals(CoroutineHandle other) => key == other.key;
        public override bool Equals(object obj) => obj is CoroutineHandle h && h.key == key;
        public override int GetHashCode() => key;
        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) => a.key == b.key;
        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) => a.key != b.key;
    }

    public class Timing : MonoBehaviour
    {
        internal sealed class Routine
        {
            public int key;
            public IEnumerator<float> e;
            public Segment segment;
            public int? layer;
            public string tag;
            public float resumeAt = float.NegativeInfinity;
            public Func<bool> waitUntil;
            public bool paused, dead;
            public int lastFrame = -1, lastTick = -1;
        }

        /// <summary>Yield this to wait one frame.</summary>
        public const float WaitForOneFrame = float.NegativeInfinity;

        static Timing instance;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<int, Routine> byKey = new Dictionary<int, Routine>();
        static int nextKey;
        static Func<bool> pendingWait;
        static Segment currentSegment = Segment.Update;
        static float updateTime, fixedTime, lateTime, slowTime, realTime, slowAccum;
        static float realDelta;
        static int frame, tick;

        /// <summary>Seconds between SlowUpdate ticks (unscaled).</summary>
        const float TimeBetweenSlowUpdateCalls = 1f / 7f;

        public static Timing Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("Timing Controller");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Timing>();
                }
                return instance;
            }
        }

        /// <summary>Time of the segment being run (Update's outside of coroutines).</summary>
        public static float LocalTime => TimeOf(currentSegment);

        static float TimeOf(Segment s) => s switch
        {
            Segment.FixedUpdate => fixedTime,
            Segment.LateUpdate => lateTime,
            Segment.SlowUpdate => slowTime,
            Segment.RealtimeUpdate => realTime,
            _ => updateTime,
        };

        internal static Routine Find(int key) => byKey.TryGetValue(key, out var r) && !r.dead ? r : null;

        // ---- running ----
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine) => Run(coroutine, Segment.Update, null, null);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment) => Run(coroutine, segment, null, null);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, int layer) => Run(coroutine, Segment.Update, layer, null);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, string tag) => Run(coroutine, Segment.Update, null, tag);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, GameObject gameObj)
            => Run(coroutine, Segment.Update, gameObj == null ? (int?)null : gameObj.GetInstanceID(), null);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment, int layer) => Run(coroutine, segment, layer, null);

        static CoroutineHandle Run(IEnumerator<float> coroutine, Segment segment, int? layer, string tag)
        {
            if (coroutine == null) return default;
            _ = Instance;
            var r = new Routine { key = ++nextKey, e = coroutine, segment = segment, layer = layer, tag = tag, lastFrame = frame, lastTick = tick };
            routines.Add(r);
            byKey[r.key] = r;
            // MEC runs a new coroutine up to its first yield at once.
            var saved = currentSegment;
            currentSegment = segment;
            try { Step(r); }
            finally { currentSegment = saved; }
            return new CoroutineHandle(r.key);
        }

        static void Step(Routine r)
        {
            pendingWait = null;
            bool more;
            try { more = r.e.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); more = false; }
            if (r.dead) return;
            if (!more) { End(r); return; }
            float v = r.e.Current;
            if (float.IsNaN(v))
            {
                r.waitUntil = pendingWait;
                r.resumeAt = float.NegativeInfinity;
            }
            else r.resumeAt = v;
            pendingWait = null;
        }

        static void End(Routine r)
        {
            if (r.dead) return;
            r.dead = true;
            byKey.Remove(r.key);
        }

        static void Tick(Segment segment)
        {
            tick++;
            currentSegment = segment;
            float now = TimeOf(segment);
            int count = routines.Count;
            for (int i = 0; i < count && i < routines.Count; i++)
            {
                var r = routines[i];
                if (r.dead || r.paused || r.segment != segment) continue;
                // a coroutine runs at most once a frame (FixedUpdate: once a fixed step), its start included
                if (segment == Segment.FixedUpdate ? r.lastTick == tick : r.lastFrame == frame) continue;
                if (r.waitUntil != null)
                {
                    bool ok;
                    try { ok = r.waitUntil(); }
                    catch (Exception ex) { Debug.LogException(ex); End(r); continue; }
                    if (!ok) continue;
                    r.waitUntil = null;
                }
                else if (r.resumeAt > now) continue;
                r.lastFrame = frame; r.lastTick = tick;
                Step(r);
            }
            routines.RemoveAll(x => x.dead);
            currentSegment = Segment.Update;
        }

        void Update()
        {
            frame++;
            updateTime += Time.deltaTime;
            realDelta = Time.unscaledDeltaTime; realTime += realDelta;
            Tick(Segment.Update);
            Tick(Segment.RealtimeUpdate);
            slowAccum += realDelta;
            // The SlowUpdate interval here is a fixed 1/7 second; MEC instead keeps
            // TimeBetweenSlowUpdateCalls as a public field on the Timing instance that can be
            // changed at run time, so the stub ignores any change a caller might expect to make.
            if (slowAccum >= TimeBetweenSlowUpdateCalls)
            {
                slowTime += slowAccum; slowAccum = 0f;
                Tick(Segment.SlowUpdate);
            }
        }

        void FixedUpdate()
        {
            fixedTime += Time.fixedDeltaTime;
            Tick(Segment.FixedUpdate);
        }

        void OnDestroy()
        {
            // the controller going away takes its coroutines with it
            if (instance != this && instance != null) return;
            foreach (var r in routines) r.dead = true;
            routines.Clear();
            byKey.Clear();
        }

        void LateUpdate()
        {
            lateTime += Time.deltaTime;
            Tick(Segment.LateUpdate);
        }

        // ---- waits ----
        /// <summary>The LocalTime at which to resume: yield its result.</summary>
        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime)) waitTime = 0f;
            return LocalTime + waitTime;
        }

        public static float WaitUntilTrue(Func<bool> evaluatorFunc)
        {
            if (evaluatorFunc == null || evaluatorFunc()) return 0f;
            pendingWait = evaluatorFunc;
            return float.NaN;
        }

        public static float WaitUntilFalse(Func<bool> evaluatorFunc)
        {
            if (evaluatorFunc == null || !evaluatorFunc()) return 0f;
            pendingWait = () => !evaluatorFunc();
            return float.NaN;
        }

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            if (!otherCoroutine.IsRunning) return 0f;
            pendingWait = () => !otherCoroutine.IsRunning;
            return float.NaN;
        }

        /// <summary>Starts the coroutine in the current segment and waits until it ends.</summary>
        public static float WaitUntilDone(IEnumerator<float> newCoroutine)
        {
            var saved = pendingWait;
            var h = Run(newCoroutine, currentSegment, null, null);
            pendingWait = saved;
            return WaitUntilDone(h);
        }

        // ---- kill / pause / resume ----
        static int Apply(Func<Routine, bool> match, Action<Routine> act)
        {
            int n = 0;
            foreach (var r in routines.ToArray())
                if (!r.dead && match(r)) { act(r); n++; }
            return n;
        }

        public static int KillCoroutines() => Apply(_ => true, End);
        public static int KillCoroutines(CoroutineHandle handle) => Apply(r => r.key == handle.Key, End);
        public static int KillCoroutines(int layer) => Apply(r => r.layer == layer, End);
        public static int KillCoroutines(string tag) => Apply(r => tag != null && r.tag == tag, End);
        public static int KillCoroutines(GameObject gameObj) => gameObj is null ? 0 : KillCoroutines(gameObj.GetInstanceID());

        public static int PauseCoroutines() => Apply(_ => true, r => r.paused = true);
        public static int PauseCoroutines(CoroutineHandle handle) => Apply(r => r.key == handle.Key, r => r.paused = true);
        public static int PauseCoroutines(int layer) => Apply(r => r.layer == layer, r => r.paused = true);
        public static int PauseCoroutines(string tag) => Apply(r => tag != null && r.tag == tag, r => r.paused = true);

        public static int ResumeCoroutines() => Apply(_ => true, r => r.paused = false);
        public static int ResumeCoroutines(CoroutineHandle handle) => Apply(r => r.key == handle.Key, r => r.paused = false);
        public static int ResumeCoroutines(int layer) => Apply(r => r.layer == layer, r => r.paused = false);
        public static int ResumeCoroutines(string tag) => Apply(r => tag != null && r.tag == tag, r => r.paused = false);

        public static bool IsRunning(CoroutineHandle handle) => handle.IsRunning;
        public static bool IsAliveAndPaused(CoroutineHandle handle)
        {
            var r = handle.IsValid ? Find(handle.Key) : null;
            return r != null && r.paused;
        }
    }

    public static class MECExtensionMethods
    {
        /// <summary>Ends the coroutine once the GameObject is destroyed or inactive in the hierarchy.</summary>
        public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
        {
            while (gameObject != null && gameObject.activeInHierarchy && coroutine.MoveNext())
                yield return coroutine.Current;
        }

        public static float WaitUntilDone(this IEnumerator<float> newCoroutine) => Timing.WaitUntilDone(newCoroutine);
    }

    public static class MECExtensionMethods2
    {
        /// <summary>Ends the coroutine once the condition returns false.</summary>
        public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, Func<bool> condition)
        {
            while (condition() && coroutine.MoveNext())
                yield return coroutine.Current;
        }
    }
}
