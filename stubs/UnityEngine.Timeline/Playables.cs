// Stands in for UnityEngine.Playables (PlayableDirector, PlayableAsset, PlayableBehaviour, Playable,
// ScriptPlayable<T>, PlayableGraph, FrameData, PlayableBinding, ExposedReference<T>, IExposedPropertyTable)
// and UnityEngine.PropertyName. The director builds a graph from its asset's clips (a TimelineAsset's
// tracks, or the asset itself as one clip), advances its time each frame, and calls the game's own
// behaviours: OnGraphStart, OnPlayableCreate, OnBehaviourPlay, PrepareFrame, ProcessFrame,
// OnBehaviourPause, OnGraphStop, OnPlayableDestroy; it raises played, paused and stopped.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        private readonly string m_Name;
        public PropertyName(string name) { m_Name = name ?? ""; }
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public bool Equals(PropertyName other) => (m_Name ?? "") == (other.m_Name ?? "");
        public override bool Equals(object obj) => obj is PropertyName p && Equals(p);
        public override int GetHashCode() => (m_Name ?? "").GetHashCode();
        public override string ToString() => m_Name ?? "";
        public static bool operator ==(PropertyName a, PropertyName b) => a.Equals(b);
        public static bool operator !=(PropertyName a, PropertyName b) => !a.Equals(b);
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var v = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return v as T;
            }
            return defaultValue as T;
        }
    }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public static readonly double DefaultDuration = double.PositiveInfinity;
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    [Serializable]
    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() => MemberwiseClone();
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    [Serializable]
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => PlayableBinding.DefaultDuration;
        public virtual IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
    }

    internal sealed class PlayableNode
    {
        public GraphNode graph;
        public IPlayableBehaviour behaviour;
        public double time;
        public double duration = double.PositiveInfinity;
        public bool destroyed;
    }

    internal sealed class GraphNode
    {
        public IExposedPropertyTable resolver;
        public readonly List<PlayableNode> playables = new List<PlayableNode>();
        public bool destroyed;
    }

    public struct PlayableHandle
    {
        internal PlayableNode node;
        public bool IsValid() => node != null && !node.destroyed;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct PlayableGraph
    {
        internal GraphNode m_Graph;
        internal PlayableGraph(GraphNode g) { m_Graph = g; }

        public static PlayableGraph Create() => new PlayableGraph(new GraphNode());
        public bool IsValid() => m_Graph != null && !m_Graph.destroyed;
        public IExposedPropertyTable GetResolver() => m_Graph?.resolver;
        public void SetResolver(IExposedPropertyTable resolver) { if (m_Graph != null) m_Graph.resolver = resolver; }

        public void Destroy()
        {
            if (m_Graph == null || m_Graph.destroyed) return;
            foreach (var n in m_Graph.playables.ToArray())
            {
                if (n.destroyed) continue;
                n.destroyed = true;
                n.behaviour?.OnPlayableDestroy(new Playable(n));
            }
            m_Graph.destroyed = true;
        }

        internal Playable AddPlayable(IPlayableBehaviour behaviour)
        {
            if (m_Graph == null) throw new InvalidOperationException("The PlayableGraph is invalid.");
            var node = new PlayableNode { graph = m_Graph, behaviour = behaviour };
            m_Graph.playables.Add(node);
            var p = new Playable(node);
            behaviour?.OnPlayableCreate(p);
            return p;
        }
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal readonly PlayableNode m_Node;
        internal Playable(PlayableNode node) { m_Node = node; }
        public static Playable Null => default;
        /// <summary>
        /// inputCount is ignored and the playable has no behaviour, inputs or outputs. Unity
        /// creates the requested number of input ports that other playables can connect to.
        /// </summary>
        public static Playable Create(PlayableGraph graph, int inputCount = 0) => graph.AddPlayable(null);
        public PlayableHandle GetHandle() => new PlayableHandle { node = m_Node };
        public bool Equals(Playable other) => m_Node == other.m_Node;
        public override bool Equals(object obj) => obj is Playable p && Equals(p);
        public override int GetHashCode() => m_Node?.GetHashCode() ?? 0;
    }

    public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        private readonly PlayableNode m_Node;
        private ScriptPlayable(PlayableNode node) { m_Node = node; }

        public static ScriptPlayable<T> Null => default;
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, new T(), inputCount);
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // The template object itself becomes the playable's behaviour, so later changes seen
            // through GetBehaviour also show on the caller's template. Unity's
            // ScriptPlayable.Create clones the template instead.
            var behaviour = template ?? new T();
            return new ScriptPlayable<T>(graph.AddPlayable(behaviour).m_Node);
        }

        public T GetBehaviour() => m_Node?.behaviour as T;
        public PlayableHandle GetHandle() => new PlayableHandle { node = m_Node };
        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.m_Node);
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.m_Node != null && !(playable.m_Node.behaviour is T)) throw new InvalidCastException($"Incompatible handle: Cannot cast to ScriptPlayable<{typeof(T).Name}>");
            return new ScriptPlayable<T>(playable.m_Node);
        }
        public bool Equals(ScriptPlayable<T> other) => m_Node == other.m_Node;
    }

    public static class PlayableExtensions
    {
        private static PlayableNode Node<U>(U playable) where U : struct, IPlayable
        {
            var n = playable.GetHandle().node;
            if (n == null || n.destroyed) throw new InvalidOperationException("This PlayableHandle is invalid.");
            return n;
        }

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();
        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable => new PlayableGraph(Node(playable).graph);
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable).time;
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).time = value;
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => Node(playable).duration;
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).duration = value;
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        // one clip of the graph: where it sits on the director's timeline and what it drives
        private sealed class Clip
        {
            public double start, end;
            public Playable playable;
            public Object track;
            public bool active;
        }

        private PlayableAsset m_PlayableAsset;
        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();
        private readonly List<Clip> m_Clips = new List<Clip>();
        [NonSerialized] private PlayableGraph m_Graph;

        public PlayableAsset playableAsset { get => m_PlayableAsset; set { if (m_PlayableAsset != value) { DestroyGraph(); m_PlayableAsset = value; } } }
        public double time { get; set; }
        public double initialTime { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public bool playOnAwake { get; set; } = true;
        public PlayState state { get; private set; } = PlayState.Paused;
        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0.0;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void SetGenericBinding(Object key, Object value) { if (key != null) m_Bindings[key] = value; }

        public void SetReferenceValue(PropertyName id, Object value) => m_References[id] = value;
        public Object GetReferenceValue(PropertyName id, out bool idValid) { idValid = m_References.TryGetValue(id, out var v); return v; }

        /// <summary>
        /// Each timeline clip becomes its own playable, driven directly by this director. Unity's
        /// timeline builds a graph with track mixers that blend overlapping clips; here two clips
        /// on one track at the same time both run fully.
        /// </summary>
        private void BuildGraph()
        {
            if (m_Graph.IsValid() || m_PlayableAsset == null) return;
            m_Graph = PlayableGraph.Create();
            m_Graph.SetResolver(this);
            m_Clips.Clear();
            if (m_PlayableAsset is TimelineAsset timeline)
            {
                foreach (var track in timeline.GetOutputTracks())
                foreach (var c in track.GetClips())
                {
                    if (!(c.asset is IPlayableAsset asset)) continue;
                    var p = asset.CreatePlayable(m_Graph, gameObject);
                    if (!p.IsValid()) continue;
                    p.SetDuration(c.duration);
                    m_Clips.Add(new Clip { start = c.start, end = c.end, playable = p, track = track });
                }
            }
            else
            {
                var p = m_PlayableAsset.CreatePlayable(m_Graph, gameObject);
                if (p.IsValid())
                {
                    if (double.IsInfinity(p.GetDuration())) p.SetDuration(m_PlayableAsset.duration);
                    m_Clips.Add(new Clip { start = 0, end = m_PlayableAsset.duration, playable = p, track = m_PlayableAsset });
                }
            }
            foreach (var c in m_Clips) Call(c, b => b.OnGraphStart(c.playable));
        }

        private void DestroyGraph()
        {
            if (!m_Graph.IsValid()) return;
            foreach (var c in m_Clips) Call(c, b => b.OnGraphStop(c.playable));
            m_Graph.Destroy();
            m_Graph = default;
            m_Clips.Clear();
        }

        private static void Call(Clip c, Action<IPlayableBehaviour> call)
        {
            var b = c.playable.m_Node?.behaviour;
            if (b == null) return;
            try { call(b); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static FrameData Frame(float dt, PlayState playState) => new FrameData { deltaTime = dt, effectivePlayState = playState };

        public void Play()
        {
            if (m_PlayableAsset == null) return;
            BuildGraph();
            if (state == PlayState.Playing) return;
            state = PlayState.Playing;
            foreach (var c in m_Clips)
                if (c.active) Call(c, b => b.OnBehaviourPlay(c.playable, Frame(0f, PlayState.Playing)));
            Evaluate(0f);
            played?.Invoke(this);
        }


        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            foreach (var c in m_Clips)
                if (c.active) Call(c, b => b.OnBehaviourPause(c.playable, Frame(0f, PlayState.Paused)));
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (state == PlayState.Playing || !m_Graph.IsValid()) return;
            state = PlayState.Playing;
            foreach (var c in m_Clips)
                if (c.active) Call(c, b => b.OnBehaviourPlay(c.playable, Frame(0f, PlayState.Playing)));
        }

        public void Stop()
        {
            bool had = m_Graph.IsValid();
            foreach (var c in m_Clips)
                if (c.active) { c.active = false; Call(c, b => b.OnBehaviourPause(c.playable, Frame(0f, PlayState.Paused))); }
            DestroyGraph();
            state = PlayState.Paused;
            time = initialTime;
            if (had) stopped?.Invoke(this);
        }

        public void Evaluate()
        {
            BuildGraph();
            Evaluate(0f);
        }

        // sets each clip active or not at the current time and runs the active ones
        private void Evaluate(float dt)
        {
            foreach (var c in m_Clips.ToArray())
            {
                if (!m_Graph.IsValid()) return;
                bool active = time >= c.start && time < c.end;
                if (c.active && !active)
                {
                    c.active = false;
                    c.playable.SetTime(Math.Min(time, c.end) - c.start);
                    Call(c, b => b.OnBehaviourPause(c.playable, Frame(dt, PlayState.Paused)));
                }
                else if (active)
                {
                    // Clip-local time here is director time minus the clip's start. For example,
                    // director time 3.5 with a clip starting at 2 gives 1.5. Unity's timeline also
                    // applies the clip's clipIn and timeScale.
                    c.playable.SetTime(time - c.start);
                    var info = Frame(dt, PlayState.Playing);
                    if (!c.active)
                    {
                        c.active = true;
                        Call(c, b => b.OnBehaviourPlay(c.playable, info));
                    }
                    var playerData = c.track != null && m_Bindings.TryGetValue(c.track, out var bound) ? bound : null;
                    Call(c, b => b.PrepareFrame(c.playable, info));
                    Call(c, b => b.ProcessFrame(c.playable, info, playerData));
                }
            }
        }

        private void Awake()
        {
            if (playOnAwake && m_PlayableAsset != null) Play();
        }

        // the player loop calls this each frame while the director is enabled on an active object
        private void Update()
        {
            if (state != PlayState.Playing || !m_Graph.IsValid()) return;
            float dt = Time.deltaTime;
            time += dt;
            double d = duration;
            if (time >= d)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.Loop:
                        time = d > 0 ? time % d : 0;
                        break;
                    case DirectorWrapMode.Hold:
                        time = d;
                        break;
                    default:
                        time = d;
                        Evaluate(dt);
                        Stop();
                        return;
                }
            }
            Evaluate(dt);
        }
    }
}
