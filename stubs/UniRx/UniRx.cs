// Stand-in for UniRx (neuecc): a facade over System.Reactive 7 in namespace UniRx, with the
// UniRx-only pieces the game calls (main-thread scheduler pumped on the frame loop, ObserveOnMainThread,
// FromCoroutine, CreateWithState, ThrottleFirst, DoOn*, ReactiveProperty, AddTo, SubscribeToText).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RxLinq = System.Reactive.Linq.Observable;
using RxConcurrency = System.Reactive.Concurrency;
using RxDisposables = System.Reactive.Disposables;

namespace UniRx
{
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
        public static bool operator ==(Unit a, Unit b) => true;
        public static bool operator !=(Unit a, Unit b) => false;
    }

    public interface IScheduler : RxConcurrency.IScheduler { }

    public static class Scheduler
    {
        static readonly IScheduler currentThread = new Forwarding(RxConcurrency.Scheduler.CurrentThread);
        static readonly IScheduler threadPool = new Forwarding(RxConcurrency.TaskPoolScheduler.Default);

        /// <summary>Runs work in the Update of a hidden dispatcher object (scaled time for delays), as UniRx does.</summary>
        public static IScheduler MainThread { get { MainThreadDispatcher.Ensure(); return MainThreadDispatcher.Scheduler; } }
        /// <summary>The same, its delays counted in real time (Time.timeScale aside).</summary>
        public static IScheduler MainThreadIgnoreTimeScale { get { MainThreadDispatcher.Ensure(); return MainThreadDispatcher.IgnoreTimeScaleScheduler; } }
        public static IScheduler CurrentThread => currentThread;
        /// <summary>
        /// Internal in this stub, so game code cannot name it; UniRx makes Scheduler.ThreadPool
        /// public.
        /// </summary>
        internal static IScheduler ThreadPool => threadPool;

        sealed class Forwarding : IScheduler
        {
            readonly RxConcurrency.IScheduler inner;
            public Forwarding(RxConcurrency.IScheduler inner) { this.inner = inner; }
            public DateTimeOffset Now => inner.Now;
            public IDisposable Schedule<TState>(TState state, Func<RxConcurrency.IScheduler, TState, IDisposable> action) => inner.Schedule(state, action);
            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<RxConcurrency.IScheduler, TState, IDisposable> action) => inner.Schedule(state, dueTime, action);
            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<RxConcurrency.IScheduler, TState, IDisposable> action) => inner.Schedule(state, dueTime, action);
        }
    }

    /// <summary>Hidden object whose Update runs the work posted to the main thread (queue safe from any thread).</summary>
    public class MainThreadDispatcher : UnityEngine.MonoBehaviour
    {
        sealed class Item { public float remaining; public Action action; public bool cancelled; public bool unscaled; }

        static readonly object gate = new object();
        static readonly List<Item> items = new List<Item>();
        static MainThreadDispatcher instance;
        internal static readonly IScheduler Scheduler = new MainThreadScheduler(false);
        internal static readonly IScheduler IgnoreTimeScaleScheduler = new MainThreadScheduler(true);

        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new UnityEngine.GameObject("MainThreadDispatcher");
            instance = go.AddComponent<MainThreadDispatcher>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        internal static IDisposable Post(Action action, float delaySeconds, bool unscaled = false)
        {
            var item = new Item { remaining = delaySeconds, action = action, unscaled = unscaled };
            lock (gate) items.Add(item);
            return RxDisposables.Disposable.Create(() => item.cancelled = true);
        }

        void OnDestroy()
        {
            if (instance != this && instance != null) return;
            lock (gate) items.Clear();
        }

        void Update()
        {
            float dt = UnityEngine.Time.deltaTime;
            List<Item> due = null;
            lock (gate)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var it = items[i];
                    if (it.cancelled) { items.RemoveAt(i--); continue; }
                    it.remaining -= it.unscaled ? UnityEngine.Time.unscaledDeltaTime : dt;
                    if (it.remaining > 1e-5f) continue;
                    (due ??= new List<Item>()).Add(it);
                    items.RemoveAt(i--);
                }
            }
            if (due == null) return;
            foreach (var it in due)
            {
                if (it.cancelled) continue;
                try { it.action(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        sealed class MainThreadScheduler : IScheduler
        {
            readonly bool unscaled;
            public MainThreadScheduler(bool unscaled) { this.unscaled = unscaled; }
            public DateTimeOffset Now => RxConcurrency.Scheduler.Now;
            public IDisposable Schedule<TState>(TState state, Func<RxConcurrency.IScheduler, TState, IDisposable> action)
                => Schedule(state, TimeSpan.Zero, action);
            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<RxConcurrency.IScheduler, TState, IDisposable> action)
                => Schedule(state, dueTime - Now, action);
            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<RxConcurrency.IScheduler, TState, IDisposable> action)
            {
                var inner = new RxDisposables.SingleAssignmentDisposable();
                var posted = Post(() => { if (!inner.IsDisposed) inner.Disposable = action(this, state); },
                    (float)Math.Max(0, dueTime.TotalSeconds), unscaled);
                return RxDisposables.StableCompositeDisposable.Create(posted, inner);
            }
        }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = RxDisposables.Disposable.Empty;
        public static IDisposable Create(Action dispose) => RxDisposables.Disposable.Create(dispose);
    }

    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly RxDisposables.CompositeDisposable inner = new RxDisposables.CompositeDisposable();
        public int Count => inner.Count;
        public bool IsReadOnly => false;
        public void Add(IDisposable item) => inner.Add(item);
        public bool Remove(IDisposable item) => inner.Remove(item);
        public void Clear() => inner.Clear();
        public bool Contains(IDisposable item) => inner.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
        public IEnumerator<IDisposable> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() => inner.Dispose();
    }

    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    /// <summary>Holds a value; a subscriber gets the current value at once, then each distinct change.</summary>
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        T value;
        readonly System.Reactive.Subjects.Subject<T> changes = new System.Reactive.Subjects.Subject<T>();
        bool disposed;

        public ReactiveProperty() : this(default(T)) { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        protected virtual IEqualityComparer<T> EqualityComparer => EqualityComparer<T>.Default;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer.Equals(this.value, value)) return;
                SetValue(value);
                if (!disposed) changes.OnNext(this.value);
            }
        }

        protected virtual void SetValue(T value) { this.value = value; }

        public void SetValueAndForceNotify(T value)
        {
            SetValue(value);
            if (!disposed) changes.OnNext(this.value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed) { observer.OnCompleted(); return Disposable.Empty; }
            var d = changes.Subscribe(observer);
            observer.OnNext(value);
            return d;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            changes.OnCompleted();
            changes.Dispose();
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }


    public static class Observable
    {
        public static IObservable<T> Return<T>(T value) => RxLinq.Return(value, RxConcurrency.Scheduler.Immediate);
        public static IObservable<T> Return<T>(T value, IScheduler scheduler) => RxLinq.Return(value, scheduler);
        public static IObservable<T> Throw<T>(Exception error) => RxLinq.Throw<T>(error, RxConcurrency.Scheduler.Immediate);
        public static IObservable<T> Empty<T>() => RxLinq.Empty<T>(RxConcurrency.Scheduler.Immediate);
        public static IObservable<T> Never<T>() => RxLinq.Never<T>();
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => RxLinq.Create(subscribe);
        public static IObservable<T> CreateWithState<T, TState>(TState state, Func<TState, IObserver<T>, IDisposable> subscribe)
            => RxLinq.Create<T>(o => subscribe(state, o));
        public static IObservable<T> Defer<T>(Func<IObservable<T>> factory) => RxLinq.Defer(factory);

        // Time-based sources run on the main-thread scheduler (scaled time), UniRx's default for them.
        public static IObservable<long> Timer(TimeSpan dueTime) => RxLinq.Timer(dueTime, Scheduler.MainThread);
        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler) => RxLinq.Timer(dueTime, scheduler);
        public static IObservable<long> Interval(TimeSpan period) => Interval(period, Scheduler.MainThread);
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler)
            => RxLinq.Create<long>(o =>
            {
                long n = 0;
                var serial = new RxDisposables.SerialDisposable();
                Action tick = null;
                tick = () => serial.Disposable = scheduler.Schedule(period, () => { o.OnNext(n++); tick(); });
                tick();
                return serial;
            });

        public static IObservable<Unit> Start(Action action) => Start(action, Scheduler.ThreadPool);
        public static IObservable<Unit> Start(Action action, IScheduler scheduler)
            => RxLinq.Start(action, scheduler).Select(_ => Unit.Default);

        public static IObservable<T[]> WhenAll<T>(IEnumerable<IObservable<T>> sources)
            => RxLinq.Select(RxLinq.ToList(RxLinq.Merge(RxLinq.Select(RxLinq.ToObservable(IndexAll(sources), RxConcurrency.Scheduler.Immediate),
                    p => RxLinq.Select(RxLinq.LastAsync(p.Value), v => (p.Key, v))))),
                list => { var a = new T[list.Count]; var order = new List<(int, T)>(list); order.Sort((x, y) => x.Item1.CompareTo(y.Item1)); for (int i = 0; i < a.Length; i++) a[i] = order[i].Item2; return a; });
        public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources) => WhenAll((IEnumerable<IObservable<T>>)sources);

        static IEnumerable<KeyValuePair<int, IObservable<T>>> IndexAll<T>(IEnumerable<IObservable<T>> sources)
        {
            int i = 0;
            foreach (var s in sources) yield return new KeyValuePair<int, IObservable<T>>(i++, s);
        }

        /// <summary>Runs the coroutine on the main-thread dispatcher; it pushes values to the observer itself.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
            => RxLinq.Create<T>(observer =>
            {
                var cancel = new RxDisposables.BooleanDisposable();
                MainThreadDispatcher.Ensure();
                var safe = new CancellableObserver<T>(observer, cancel);
                var host = CoroutineHost.Get();
                host.StartCoroutine(Run(coroutine(safe), cancel));
                return cancel;
            });

        static IEnumerator Run(IEnumerator inner, RxDisposables.BooleanDisposable cancel)
        {
            while (!cancel.IsDisposed && inner.MoveNext()) yield return inner.Current;
        }

        sealed class CancellableObserver<T> : IObserver<T>
        {
            readonly IObserver<T> inner; readonly RxDisposables.BooleanDisposable cancel;
            public CancellableObserver(IObserver<T> inner, RxDisposables.BooleanDisposable cancel) { this.inner = inner; this.cancel = cancel; }
            public void OnNext(T value) { if (!cancel.IsDisposed) inner.OnNext(value); }
            public void OnError(Exception error) { if (!cancel.IsDisposed) inner.OnError(error); }
            public void OnCompleted() { if (!cancel.IsDisposed) inner.OnCompleted(); }
        }

        // ---- operators (extension methods, forwarded to System.Reactive) ----
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => RxLinq.Select(source, selector);
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => RxLinq.Where(source, predicate);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => RxLinq.SelectMany(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other) => RxLinq.SelectMany(source, other);
        public static IObservable<TR> SelectMany<T, TC, TR>(this IObservable<T> source, Func<T, IObservable<TC>> collection, Func<T, TC, TR> result)
            => RxLinq.SelectMany(source, collection, result);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, Task<TR>> selector) => RxLinq.SelectMany(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, int, IObservable<TR>> selector) => RxLinq.SelectMany(source, selector);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => RxLinq.Take(source, count);
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => RxLinq.Switch(sources);
        public static IObservable<T> Share<T>(this IObservable<T> source) => RxLinq.RefCount(RxLinq.Publish(source));
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
            => RxLinq.SelectMany(RxLinq.LastAsync(source), selector);
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, IObservable<TR> other)
            => RxLinq.SelectMany(RxLinq.LastAsync(source), _ => other);
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => RxLinq.Select(source, _ => Unit.Default);
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => RxLinq.StartWith(source, RxConcurrency.Scheduler.Immediate, value);
        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => RxLinq.Finally(source, finallyAction);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => RxLinq.Do(source, onNext);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => RxLinq.Do(source, onNext, onError);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) => RxLinq.Do(source, onNext, onError, onCompleted);
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) => RxLinq.Do(source, _ => { }, onError);
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => RxLinq.Do(source, _ => { }, onCompleted);
        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe)
            => RxLinq.Defer(() => { onSubscribe(); return source; });
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> handler) where TException : Exception
            => RxLinq.Catch(source, handler);
        public static IObservable<T> Retry<T>(this IObservable<T> source) => RxLinq.Retry(source);
        public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount) => RxLinq.Retry(source, retryCount);
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => RxLinq.Timeout(source, dueTime, Scheduler.MainThread);
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler) => RxLinq.Timeout(source, dueTime, scheduler);
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => RxLinq.Throttle(source, dueTime, Scheduler.MainThread);
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler) => RxLinq.Throttle(source, dueTime, scheduler);
        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime) => RxLinq.DelaySubscription(source, dueTime, Scheduler.MainThread);
        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
            => RxLinq.DelaySubscription(source, dueTime, (RxConcurrency.IScheduler)scheduler ?? Scheduler.MainThread);
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler) => RxLinq.SubscribeOn(source, scheduler);
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => RxLinq.ObserveOn(source, Scheduler.MainThread);

        /// <summary>Lets the first value through, then drops values for dueTime (main-thread time).</summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime)
            => RxLinq.Create<T>(o =>
            {
                var gate = new object();
                bool open = true;
                var timer = new RxDisposables.SerialDisposable();
                var sub = source.Subscribe(x =>
                {
                    lock (gate) { if (!open) return; open = false; }
                    o.OnNext(x);
                    timer.Disposable = Scheduler.MainThread.Schedule(dueTime, () => { lock (gate) open = true; });
                }, o.OnError, o.OnCompleted);
                return RxDisposables.StableCompositeDisposable.Create(sub, timer);
            });

        static IDisposable Schedule(this IScheduler scheduler, TimeSpan dueTime, Action action)
            => scheduler.Schedule(action, dueTime, (s, a) => { a(); return RxDisposables.Disposable.Empty; });

        // ---- Task bridges and await ----
        public static Task<T> ToTask<T>(this IObservable<T> source) => System.Reactive.Threading.Tasks.TaskObservableExtensions.ToTask(source);
        public static Task<T> ToTask<T>(this IObservable<T> source, CancellationToken token) => System.Reactive.Threading.Tasks.TaskObservableExtensions.ToTask(source, token);
        public static IObservable<T> ToObservable<T>(this Task<T> task) => System.Reactive.Threading.Tasks.TaskObservableExtensions.ToObservable(task);
        public static IObservable<Unit> ToObservable(this Task task)
            => RxLinq.Select(System.Reactive.Threading.Tasks.TaskObservableExtensions.ToObservable(task), _ => Unit.Default);
        public static System.Reactive.Subjects.AsyncSubject<T> GetAwaiter<T>(this IObservable<T> source) => RxLinq.GetAwaiter(source);
    }

    /// <summary>Hidden component that runs FromCoroutine coroutines on the frame loop.</summary>
    public class CoroutineHost : UnityEngine.MonoBehaviour
    {
        static CoroutineHost instance;
        public static CoroutineHost Get()
        {
            if (instance == null)
            {
                var go = new UnityEngine.GameObject("UniRxCoroutineHost");
                instance = go.AddComponent<CoroutineHost>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposes when the GameObject is destroyed.</summary>
        public static T AddTo<T>(this T disposable, UnityEngine.GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>() ?? gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, UnityEngine.Component component) where T : IDisposable
        {
            if (component == null) { disposable.Dispose(); return disposable; }
            return AddTo(disposable, component.gameObject);
        }
    }

    public class ObservableDestroyTrigger : UnityEngine.MonoBehaviour
    {
        readonly List<IDisposable> disposables = new List<IDisposable>();
        bool destroyed;
        public void Add(IDisposable d) { if (destroyed) d.Dispose(); else disposables.Add(d); }
        void OnDestroy()
        {
            destroyed = true;
            foreach (var d in disposables.ToArray()) d.Dispose();
            disposables.Clear();
        }
    }

    public static class UnityUIComponentExtensions
    {
        /// <summary>
        /// A null value sets an empty text in this stub; UniRx calls ToString on the value itself,
        /// so a null throws.
        /// </summary>
        public static IDisposable SubscribeToText<T>(this IObservable<T> source, UnityEngine.UI.Text text)
            => source.Subscribe(x => text.text = x == null ? "" : x.ToString());
    }
}

/// <summary>UniRx's Subscribe overloads. Declared in the global namespace rather than in UniRx: the game also sees
/// System.Reactive's System.ObservableExtensions, and a file importing both System and UniRx would find the two
/// identical sets ambiguous; global-namespace extensions are looked up first, so these are taken everywhere.</summary>
public static class ObservableExtensions
{
    public static IDisposable Subscribe<T>(this IObservable<T> source) => System.ObservableExtensions.Subscribe(source);
    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);
    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        => System.ObservableExtensions.Subscribe(source, onNext ?? (_ => { }), onError); // UniRx takes a null onNext
    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        => System.ObservableExtensions.Subscribe(source, onNext, onCompleted);
    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        => System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
}
