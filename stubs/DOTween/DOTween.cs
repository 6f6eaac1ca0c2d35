// Stand-in for DOTween (Demigiant): tweens, sequences and the tween manager, ticked each frame by a
// hidden "[DOTween]" object (scaled time, or unscaled after SetUpdate(true)). Start values are taken
// when a tween starts (after its delay); a tween whose Unity target or linked GameObject is destroyed
// is killed without callbacks, as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }

    public abstract class Tween
    {
        public object id;
        public object target;
        public float timeScale = 1f;
        /// <summary>False once killed.</summary>
        public bool active = true;

        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool independent;
        internal bool relative;
        internal bool playing = true;
        internal bool started, completed, inSequence;
        internal GameObject link;
        internal bool hasLink;
        internal float elapsed;          // time since the tween began, delay included
        internal int completedLoops;

        internal TweenCallback onStart, onUpdate, onStepComplete, onComplete;

        internal float FullDuration => delay + (loops < 0 ? duration : duration * loops);

        internal bool TargetGone
        {
            get
            {
                if (target is UnityEngine.Object uo && uo == null) return true;
                return hasLink && link == null;
            }
        }

        /// <summary>Moves to time t (delay included) and fires the callbacks crossed.</summary>
        internal void Goto(float t)
        {
            if (!active || completed) return;
            if (loops >= 0 && t > FullDuration) t = FullDuration;
            elapsed = t;
            if (t < delay && !(delay <= 0f)) return;
            float local = t - delay;
            if (!started)
            {
                started = true;
                Startup();
                Fire(onStart);
                if (!active) return;
            }
            int loop; float pos;
            if (duration <= 0f) { loop = loops < 0 ? 0 : Math.Max(0, loops - 1); pos = 1f; }
            else
            {
                loop = (int)Math.Floor(local / duration);
                float rest = local - loop * duration;
                if (loops >= 0 && loop >= loops) { loop = loops - 1; rest = duration; }
                pos = rest / duration;
            }
            // loops finished since last time
            while (completedLoops < loop && active)
            {
                completedLoops++;
                OnLoopEnd(completedLoops);
                Fire(onStepComplete);
            }
            if (!active) return;
            bool backwards = loopType == LoopType.Yoyo && (loop % 2 == 1);
            Apply(backwards ? 1f - pos : pos, loop);
            if (!active) return;
            Fire(onUpdate);
            if (!active) return;
            if (loops >= 0 && (local >= (duration <= 0f ? 0f : duration * loops) || t >= FullDuration))
            {
                if (completedLoops < Math.Max(1, loops)) { completedLoops++; Fire(onStepComplete); if (!active) return; }
                completed = true;
                Fire(onComplete);
                if (!inSequence) Kill();
            }
        }

        internal void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal virtual void Startup() { }
        internal virtual void OnLoopEnd(int loopsDone) { }
        /// <summary>Renders the value at eased position p (0..1) of the given loop.</summary>
        internal abstract void Apply(float p, int loop);

        internal float Eased(float p) => EaseManager.Evaluate(ease, p);

        internal void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && loops >= 0 && !completed) Goto(FullDuration);
            if (!active) return;
            active = false;
            playing = false;
            DOTween.Remove(this);
        }

        internal void Complete()
        {
            if (!active || loops < 0) return;
            Goto(FullDuration);
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Interpolates a value between the getter's start value and an end value.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly Core.DOGetter<T1> getter;
        readonly Core.DOSetter<T1> setter;
        readonly Func<T1, T2, T2, float, T1> lerp;
        readonly Func<T2, T2, T2> add;
        readonly Func<T1, T2> toEnd;
        internal T2 startValue, endValue, changeValue;
        internal TPlugOptions plugOptions;
        internal Func<T2, T2, T2> sub;
        internal Func<T2, T2, T2> fixEnd;   // (start, end) => end actually used (shortest rotation)
        internal float endAxis; internal int axis = -1;   // single-axis shortcuts

        internal TweenerCore(Core.DOGetter<T1> getter, Core.DOSetter<T1> setter, T2 endValue, float duration,
            Func<T1, T2> toEnd, Func<T1, T2, T2, float, T1> lerp, Func<T2, T2, T2> add, Func<T2, T2, T2> sub)
        {
            this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration;
            this.toEnd = toEnd; this.lerp = lerp; this.add = add; this.sub = sub;
            DOTween.Add(this);
        }

        internal override void Startup()
        {
            startValue = toEnd(getter());
            if (axis >= 0 && startValue is Vector3 sv)
            {
                sv[axis] = endAxis;
                endValue = (T2)(object)sv;
                if (relative) { var rv = (Vector3)(object)startValue; rv[axis] += endAxis; endValue = (T2)(object)rv; }
            }
            else if (relative) endValue = add(startValue, endValue);
            if (fixEnd != null && !relative) endValue = fixEnd(startValue, endValue);
            changeValue = sub(endValue, startValue);
        }

        internal override void Apply(float p, int loop)
        {
            var s = startValue; var e = endValue;
            if (loopType == LoopType.Incremental)
                for (int i = 0; i < loop; i++) { s = add(s, changeValue); e = add(e, changeValue); }
            try { setter(lerp(getter(), s, e, Eased(p))); }
            catch (Exception) { Kill(); }
        }
    }

    /// <summary>Value computed by a function of time (punch, shake, text reveal).</summary>
    public sealed class FuncTweener : Tweener
    {
        readonly Action startup;
        readonly Action<float> render;
        internal FuncTweener(float duration, Action startup, Action<float> render)
        {
            this.duration = duration; this.startup = startup; this.render = render;
            DOTween.Add(this);
        }
        internal override void Startup() => startup?.Invoke();
        internal override void Apply(float p, int loop)
        {
            try { render(p); }
            catch (Exception) { Kill(); }
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float start; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> items = new List<Item>();
        float lastAppendStart;
        float prevPos = -1f;
        int renderedLoop;

        internal Sequence() { ease = Ease.Linear; DOTween.Add(this); }

        internal void AddTween(float at, Tween t)
        {
            if (t == null) return;
            DOTween.Remove(t);
            t.inSequence = true;
            items.Add(new Item { start = at, tween = t });
            duration = Math.Max(duration, at + (t.loops < 0 ? t.delay + t.duration : t.FullDuration));
        }

        internal void AddCallback(float at, TweenCallback cb)
        {
            items.Add(new Item { start = at, callback = cb });
            duration = Math.Max(duration, at);
        }

        public Sequence Append(Tween t) { lastAppendStart = duration; AddTween(duration, t); return this; }
        public Sequence Join(Tween t) { AddTween(lastAppendStart, t); return this; }
        public Sequence Insert(float atPosition, Tween t) { lastAppendStart = atPosition; AddTween(atPosition, t); return this; }
        public Sequence AppendInterval(float interval) { lastAppendStart = duration; duration += interval; return this; }
        public Sequence PrependInterval(float interval)
        {
            foreach (var i in items) i.start += interval;
            duration += interval; lastAppendStart += interval;
            return this;
        }
        public Sequence AppendCallback(TweenCallback callback) { if (callback == null) return this; lastAppendStart = duration; AddCallback(duration, callback); return this; }

        internal override void Apply(float p, int loop)
        {
            float pos = p * duration;
            if (loop != renderedLoop)
            {
                renderedLoop = loop;
                prevPos = -1f;
                foreach (var i in items)
                {
                    i.fired = false;
                    if (i.tween != null) { i.tween.completedLoops = 0; i.tween.completed = false; if (loopType == LoopType.Restart) i.tween.started = false; }
                }
            }
            foreach (var i in items)
            {
                if (!active) return;
                if (i.callback != null)
                {
                    if (!i.fired && pos >= i.start && (i.start > prevPos || (i.start == 0f && prevPos < 0f)))
                    {
                        i.fired = true;
                        Fire(i.callback);
                    }
                    continue;
                }
                var t = i.tween;
                if (!t.active) continue;
                if (pos < i.start && !t.started) continue;
                if (t.TargetGone) { t.active = false; continue; }
                float tt = Math.Max(0f, pos - i.start);
                if (t.loops < 0) tt = Math.Min(tt, t.delay + t.duration);
                t.Goto(tt);
            }
            prevPos = pos;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        internal static void Add(Tween t)
        {
            if (driver == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static void Update()
        {
            if (tweens.Count == 0) return;
            float dt = Time.deltaTime, udt = Time.unscaledDeltaTime;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.playing || t.inSequence) continue;
                if (t.TargetGone) { t.active = false; Remove(t); continue; }
                t.Goto(t.elapsed + (t.independent ? udt : dt) * t.timeScale);
            }
        }

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float, float, Plugins.Options.FloatOptions> To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float, float, Plugins.Options.FloatOptions>(getter, setter, endValue, duration, v => v,
                (cur, a, b, p) => a + (b - a) * p, (a, b) => a + b, (a, b) => a - b);
        public static TweenerCore<int, int, Plugins.Options.NoOptions> To(Core.DOGetter<int> getter, Core.DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int, int, Plugins.Options.NoOptions>(getter, setter, endValue, duration, v => v,
                (cur, a, b, p) => (int)Math.Round(a + (b - a) * p), (a, b) => a + b, (a, b) => a - b);
        public static TweenerCore<Vector2, Vector2, Plugins.Options.VectorOptions> To(Core.DOGetter<Vector2> getter, Core.DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Shortcuts.V2(getter, setter, endValue, duration);
        public static TweenerCore<Vector3, Vector3, Plugins.Options.VectorOptions> To(Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Shortcuts.V3(getter, setter, endValue, duration);
        public static TweenerCore<Color, Color, Plugins.Options.ColorOptions> To(Core.DOGetter<Color> getter, Core.DOSetter<Color> setter, Color endValue, float duration)
            => Shortcuts.Col(getter, setter, endValue, duration);

        static bool Matches(Tween t, object targetOrId) => targetOrId != null && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId));

        /// <summary>Kills the tweens whose id or target is targetOrId (completing them first if asked).</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && Matches(t, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray()) if (t.active) { t.Kill(complete); n++; }
            return n;
        }

        /// <summary>
        /// withCallbacks is ignored here. Completing a Sequence still fires its inner callbacks.
        /// DOTween skips those unless withCallbacks is true.
        /// </summary>
        public static int CompleteAll(bool withCallbacks = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray()) if (t.active && t.loops >= 0) { t.Complete(); n++; }
            return n;
        }

        public static int Pause(object targetOrId)
        {
            int n = 0;
            foreach (var t in tweens) if (t.active && Matches(t, targetOrId)) { t.playing = false; n++; }
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var t in tweens)
                if (t.active && Matches(t, targetOrId) && (!alsoCheckIfIsPlaying || t.playing)) return true;
            return false;
        }

        /// <summary>Kills every tween without callbacks.</summary>
        public static void Clear(bool destroy = false)
        {
            // The destroy argument is ignored here. DOTween's Clear(true) also destroys its
            // manager GameObject, while this stub leaves the "[DOTween]" object alive.
            foreach (var t in tweens) { t.active = false; t.playing = false; }
            tweens.Clear();
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update();
        // the manager's object going away takes its tweens with it
        void OnDestroy() => DOTween.Clear();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null && !t.started) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.started) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; }
            return t;
        }
        /// <summary>true: ignores Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independent = isIndependentUpdate; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && !t.started) t.relative = isRelative; return t; }
        /// <summary>Kills the tween when the GameObject is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null && gameObject != null) { t.link = gameObject; t.hasLink = true; }
            return t;
        }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static TweenerCore<float, float, Plugins.Options.FloatOptions> SetOptions(this TweenerCore<float, float, Plugins.Options.FloatOptions> t, bool snapping)
        {
            // In this stub the snapping flag is only stored. The float tween's lerp never rounds,
            // whereas DOTween snaps the tweened float to whole numbers.
            if (t != null) t.plugOptions.snapping = snapping;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
        public static void Complete(this Tween t) => t?.Complete();
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = false; return t; }

        /// <summary>Completes on the main loop once the tween is complete or killed.</summary>
        public static async Task AsyncWaitForCompletion(this Tween t)
        {
            while (t != null && t.active && !t.completed) await Task.Yield();
        }
    }

    internal static class EaseManager
    {
        const float Back = 1.70158f;
        public static float Evaluate(Ease ease, float t)
        {
            const float PI = (float)Math.PI;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PI / 2f);
                case Ease.OutSine: return (float)Math.Sin(t * PI / 2f);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { var u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { var u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; var u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { var u = t - 1f; return 1f + u * u * u * u * u; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; var u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t == 0f || t == 1f) return t;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: { var u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t)) : 0.5f * ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InBack: return t * t * ((Back + 1f) * t - Back);
                case Ease.OutBack: { var u = t - 1f; return u * u * ((Back + 1f) * u + Back) + 1f; }
                case Ease.InOutBack:
                {
                    const float s = Back * 1.525f;
                    if (t < 0.5f) { var u = 2f * t; return 0.5f * (u * u * ((s + 1f) * u - s)); }
                    var v = 2f * t - 2f; return 0.5f * (v * v * ((s + 1f) * v + s) + 2f);
                }
                case Ease.InElastic:
                    if (t == 0f || t == 1f) return t;
                    return -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075) * (2 * Math.PI) / 0.3));
                case Ease.OutElastic:
                    if (t == 0f || t == 1f) return t;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
                case Ease.InOutElastic:
                    return t < 0.5f ? 0.5f * Evaluate(Ease.InElastic, 2f * t) : 0.5f + 0.5f * Evaluate(Ease.OutElastic, 2f * t - 1f);
                case Ease.InBounce: return 1f - Evaluate(Ease.OutBounce, 1f - t);
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                case Ease.InOutBounce:
                    return t < 0.5f ? 0.5f * Evaluate(Ease.InBounce, 2f * t) : 0.5f * Evaluate(Ease.OutBounce, 2f * t - 1f) + 0.5f;
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash:
                    return t; // a flash without its overshoot/period settings keeps a straight line
                default: return t;
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Core.Enums { internal static class UnusedNamespaceMarker { } }
namespace DG.Tweening.Core.Easing { internal static class UnusedNamespaceMarker { } }

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { public bool snapping; }
    public struct VectorOptions { public bool snapping; }
    public struct ColorOptions { public bool alphaOnly; }
    public struct NoOptions { }
}
