// Stand-in for the Spine runtime (spine-csharp, Esoteric Software): skeleton data read from Spine's JSON
// export (animation names, durations = last key time, timeline events, skins, event data) and an
// AnimationState whose tracks advance by Update(delta) and fire Start/Interrupt/End/Complete/Event at their
// times. No bones are posed: Apply does nothing. Data with animations behaves as Spine's (an unknown name:
// FindAnimation null, SetAnimation throws); blank data (no skeleton file, a placeholder) makes any asked
// animation on the fly with duration 0 and no events, so its Complete fires on the next update.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Spine
{
    /// <summary>A list whose backing array is public; Items holds exactly Count entries.</summary>
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = Array.Empty<T>();
        public int Count;

        public void Add(T item)
        {
            // Growing one slot at a time keeps Items.Length equal to Count; Spine's ExposedList
            // grows by capacity, so there Items can be longer than Count and loops must stop at
            // Count.
            if (Count == Items.Length) Array.Resize(ref Items, Count + 1);
            Items[Count++] = item;
        }

        internal void EnsureSize(int size)
        {
            if (Items.Length < size) Array.Resize(ref Items, size);
            if (Count < size) Count = size;
        }

        public void Clear() { Array.Clear(Items, 0, Items.Length); Count = 0; Items = Array.Empty<T>(); }

        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Count; i++) yield return Items[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EventData
    {
        public EventData(string name) { Name = name ?? throw new ArgumentNullException(nameof(name)); }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class Event
    {
        public Event(float time, EventData data) { Time = time; Data = data; }
        public EventData Data { get; }
        public float Time { get; }
        public override string ToString() => Data.Name;
    }

    public class Animation
    {
        internal readonly List<Event> events = new List<Event>();
        public Animation(string name, float duration) { Name = name; Duration = duration; }
        public string Name { get; }
        public float Duration { get; set; }
        public override string ToString() => Name;
    }

    public class Skin
    {
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class SkeletonData
    {
        public string Name;
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public ExposedList<EventData> Events { get; } = new ExposedList<EventData>();
        public Skin DefaultSkin { get; set; }

        /// <summary>The animation of that name; blank data (no animations at all) makes it on the fly, duration 0.</summary>
        public Animation FindAnimation(string animationName)
        {
            foreach (var a in Animations) if (a.Name == animationName) return a;
            // A null name gives null here, as in FindSkin and FindEvent; Spine's Find methods
            // throw ArgumentNullException for a null name.
            if (!blank || string.IsNullOrEmpty(animationName)) return null;
            var made = new Animation(animationName, 0f);
            Animations.Add(made);
            return made;
        }

        /// <summary>True for data with no animations from a skeleton file (a placeholder).</summary>
        internal bool blank = true;

        public Skin FindSkin(string skinName)
        {
            foreach (var s in Skins) if (s.Name == skinName) return s;
            return null;
        }

        public EventData FindEvent(string eventDataName)
        {
            foreach (var e in Events) if (e.Name == eventDataName) return e;
            return null;
        }

        /// <summary>Reads a Spine JSON export (3.x or 4.x layout) for what the state machine needs.</summary>
        public static SkeletonData FromJson(string json, string name = null)
        {
            var data = new SkeletonData { Name = name };
            if (string.IsNullOrWhiteSpace(json)) return data;
            var root = JObject.Parse(json);
            data.blank = !(root["animations"] is JObject a0 && a0.HasValues);
            if (root["events"] is JObject evs)
                foreach (var p in evs.Properties())
                {
                    data.Events.Add(new EventData(p.Name));
                }
            if (root["skins"] is JArray skinArr)
                foreach (var s in skinArr) data.Skins.Add(new Skin((string)s["name"]));
            else if (root["skins"] is JObject skinObj)
                foreach (var p in skinObj.Properties()) data.Skins.Add(new Skin(p.Name));
            data.DefaultSkin = data.FindSkin("default");
            if (root["animations"] is JObject anims)
                foreach (var p in anims.Properties())
                {
                    var anim = new Animation(p.Name, MaxTime(p.Value));
                    if (p.Value["events"] is JArray list)
                        foreach (var e in list)
                        {
                            var en = (string)e["name"];
                            var ed = data.FindEvent(en);
                            if (ed == null) { ed = new EventData(en); data.Events.Add(ed); }
                            // Only each key's name and time are read; the int, float and string
                            // values that a Spine event key can carry are dropped.
                            anim.events.Add(new Event((float?)e["time"] ?? 0f, ed));
                        }
                    anim.events.Sort((a, b) => a.Time.CompareTo(b.Time));
                    data.Animations.Add(anim);
                }
            return data;
        }

        static float MaxTime(JToken t)
        {
            float max = 0f;
            if (t is JObject o)
                foreach (var p in o.Properties())
                {
                    if (p.Name == "time" && p.Value.Type is JTokenType.Float or JTokenType.Integer) max = Math.Max(max, (float)p.Value);
                    else max = Math.Max(max, MaxTime(p.Value));
                }
            else if (t is JArray a)
                foreach (var c in a) max = Math.Max(max, MaxTime(c));
            return max;
        }
    }

    public class Skeleton
    {
        /// <summary>
        /// Starting with Skin set to the default skin differs from Spine, where Skin starts null
        /// and the default skin is only a fallback when attachments are looked up.
        /// </summary>
        public Skeleton(SkeletonData data) { Data = data ?? throw new ArgumentNullException(nameof(data)); Skin = data.DefaultSkin; }
        public SkeletonData Data { get; }
        public Skin Skin { get; set; }
        public float R = 1, G = 1, B = 1, A = 1;
        public float ScaleX = 1, ScaleY = 1;

        /// <summary>Sets the skin by name; a name the data lacks is kept as a new skin (placeholder data has none).</summary>
        public void SetSkin(string skinName)
        {
            // Spine throws ArgumentNullException for a null name, and an empty name fails there as
            // not found, instead of clearing the skin.
            if (string.IsNullOrEmpty(skinName)) { Skin = null; return; }
            var s = Data.FindSkin(skinName);
            // Spine's SetSkin throws ArgumentException for a skin the data lacks; here the name is
            // added as a new empty skin, so a misspelled name goes unnoticed.
            if (s == null) { s = new Skin(skinName); Data.Skins.Add(s); }
            Skin = s;
        }

        public void SetSkin(Skin newSkin) { Skin = newSkin; }
        /// <summary>
        /// Does nothing here; Spine resets every bone and slot to the setup pose.
        /// </summary>
        public void SetToSetupPose() { }
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
        public SkeletonData SkeletonData { get; }
        /// <summary>
        /// Only this default is kept, and it is merely copied onto new entries since nothing blends
        /// here; Spine's AnimationStateData also holds per-pair mixes set with SetMix.
        /// </summary>
        public float DefaultMix { get; set; }
    }

    public class TrackEntry
    {
        internal AnimationState state;
        internal TrackEntry next;
        internal float animationLast = -1f, nextTrackLast = -1f;
        internal bool started, ended, completedOnce;
        internal float trackEnd = float.MaxValue;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public float MixDuration { get; set; }
        public TrackEntry Next => next;

        /// <summary>Current time in the animation (wrapped when looping).</summary>
        public float AnimationTime
        {
            get
            {
                if (Loop)
                {
                    float duration = AnimationEnd - AnimationStart;
                    return duration == 0 ? AnimationStart : TrackTime % duration + AnimationStart;
                }
                return Math.Min(TrackTime + AnimationStart, AnimationEnd);
            }
        }

        public bool IsComplete => TrackTime >= AnimationEnd - AnimationStart;

        public event AnimationState.TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        internal void OnStart() => Start?.Invoke(this);
        internal void OnInterrupt() => Interrupt?.Invoke(this);
        internal void OnEnd() => End?.Invoke(this);
        internal void OnDispose() => Dispose?.Invoke(this);
        internal void OnComplete() => Complete?.Invoke(this);
        internal void OnEvent(Event e) => Event?.Invoke(this, e);

        public override string ToString() => Animation == null ? "<none>" : Animation.Name;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        static readonly Animation EmptyAnimation = new Animation("<empty>", 0f);

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event TrackEntryEventDelegate Event;

        public AnimationState(AnimationStateData data) { Data = data ?? throw new ArgumentNullException(nameof(data)); }

        public AnimationStateData Data { get; }
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();
        public float TimeScale { get; set; } = 1f;

        Animation Find(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("animationName cannot be null.", nameof(name));
            var a = Data.SkeletonData?.FindAnimation(name);
            if (a == null) throw new ArgumentException("Animation not found: " + name, nameof(name));
            return a;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
            => new TrackEntry
            {
                state = this, TrackIndex = trackIndex, Animation = animation, Loop = loop,
                AnimationEnd = animation.Duration, MixDuration = Data.DefaultMix,
            };

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) => SetAnimation(trackIndex, Find(animationName), loop);

        /// <summary>Replaces the track's entry (its queue dropped); the old one is interrupted and ended at once.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            var old = GetCurrent(trackIndex);
            var entry = NewEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry, old);
            return entry;
        }

        void SetCurrent(int trackIndex, TrackEntry entry, TrackEntry old)
        {
            Tracks.EnsureSize(trackIndex + 1);
            Tracks.Items[trackIndex] = entry;
            if (old != null)
            {
                for (var q = old.next; q != null; q = q.next) FireDispose(q);
                old.next = null;
                // In Spine an entry that has played stays on as the one being mixed from and gets
                // End in a later update once the mix time has passed; here it gets Interrupt and
                // End at once.
                if (old.started && !old.ended) { Fire(old, Interrupt, e => e.OnInterrupt()); FireEnd(old); }
                FireDispose(old);
            }
            entry.started = true;
            Fire(entry, Start, e => e.OnStart());
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) => AddAnimation(trackIndex, Find(animationName), loop, delay);

        /// <summary>Queues the animation after the track's last entry (delay &lt;= 0: when that one completes).</summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            if (last == null) { var e = SetAnimation(trackIndex, animation, loop); e.Delay = delay; return e; }
            while (last.next != null) last = last.next;
            var entry = NewEntry(trackIndex, animation, loop);
            if (delay <= 0f) delay = Math.Max(delay + (last.AnimationEnd - last.AnimationStart), 0f);
            entry.Delay = delay;
            last.next = entry;
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var e = SetAnimation(trackIndex, EmptyAnimation, false);
            e.MixDuration = mixDuration;
            e.trackEnd = mixDuration;
            return e;
        }

        public void ClearTracks()
        {
            for (int i = 0; i < Tracks.Count; i++) ClearTrack(i);
            Tracks.Clear();
        }

        internal void ClearTrack(int trackIndex)
        {
            var cur = GetCurrent(trackIndex);
            if (cur == null) return;
            Tracks.Items[trackIndex] = null;
            for (var q = cur.next; q != null; q = q.next) FireDispose(q);
            cur.next = null;
            FireEnd(cur);
            FireDispose(cur);
        }

        /// <summary>Advances every track by delta (scaled by TimeScale) and fires the events crossed.</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < Tracks.Count; i++)
            {
                var entry = Tracks.Items[i];
                if (entry == null) continue;
                float d = delta * entry.TimeScale;
                float before = entry.TrackTime;
                entry.TrackTime += d;
                // Timeline events and Complete fire here during Update; in Spine they are queued
                // while Apply poses the skeleton, so code that calls Update without Apply hears
                // them here but not there.
                FireTimeline(entry, before, entry.TrackTime);
                if (Tracks.Count <= i || Tracks.Items[i] != entry) continue;   // replaced by a callback

                var next = entry.next;
                if (next != null && entry.TrackTime >= next.Delay)
                {
                    float over = entry.TrackTime - next.Delay;
                    entry.next = null;
                    SetCurrent(i, next, entry);
                    if (over > 0f && Tracks.Items[i] == next)
                    {
                        float nb = next.TrackTime;
                        next.TrackTime += over;
                        FireTimeline(next, nb, next.TrackTime);
                    }
                    continue;
                }
                if (next == null && entry.TrackTime >= entry.trackEnd) ClearTrack(i);
            }
        }

        void FireTimeline(TrackEntry entry, float from, float to)
        {
            float duration = entry.AnimationEnd - entry.AnimationStart;
            var events = entry.Animation.events;
            if (to < from) return;
            if (entry.Loop && duration > 0f)
            {
                // walk loop by loop so events and completes come in order
                float t = from;
                bool first = from == 0f && !entry.completedOnce && entry.animationLast < 0f;
                while (t < to || first)
                {
                    int loop = (int)Math.Floor(t / duration);
                    float loopEnd = (loop + 1) * duration;
                    float segEnd = Math.Min(to, loopEnd);
                    float a = t - loop * duration, b = segEnd - loop * duration;
                    foreach (var ev in events)
                        if ((ev.Time > a || a == 0f && ev.Time == 0f && (first || t > 0f)) && ev.Time <= b) { FireEvent(entry, ev); if (Stale(entry)) return; }
                    first = false;
                    if (segEnd >= loopEnd) { FireComplete(entry); if (Stale(entry)) return; }
                    if (segEnd <= t) break;
                    t = segEnd;
                }
                entry.animationLast = to % duration;
                return;
            }
            float last = entry.animationLast;
            float now = Math.Min(to, duration);
            foreach (var ev in events)
                if ((ev.Time > last || last < 0f && ev.Time == 0f) && ev.Time <= now) { FireEvent(entry, ev); if (Stale(entry)) return; }
            entry.animationLast = now;
            if (!entry.completedOnce && to >= duration)
            {
                entry.completedOnce = true;
                FireComplete(entry);
            }
        }

        bool Stale(TrackEntry entry) => entry.TrackIndex >= Tracks.Count || Tracks.Items[entry.TrackIndex] != entry;

        void FireEvent(TrackEntry entry, Event e)
        {
            entry.OnEvent(e);
            Event?.Invoke(entry, e);
        }

        void FireComplete(TrackEntry entry)
        {
            entry.OnComplete();
            Complete?.Invoke(entry);
        }

        void FireEnd(TrackEntry entry)
        {
            if (entry.ended) return;
            entry.ended = true;
            Fire(entry, End, e => e.OnEnd());
        }

        void FireDispose(TrackEntry entry) => Fire(entry, Dispose, e => e.OnDispose());

        void Fire(TrackEntry entry, TrackEntryDelegate stateEvent, Action<TrackEntry> entryEvent)
        {
            entryEvent(entry);
            stateEvent?.Invoke(entry);
        }

        /// <summary>Poses the skeleton: nothing to pose here.</summary>
        public bool Apply(Skeleton skeleton) => true;
    }
}
