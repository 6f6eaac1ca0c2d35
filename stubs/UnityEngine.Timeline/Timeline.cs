// Stands in for UnityEngine.Timeline: a TimelineAsset holds tracks, a track holds clips placed at a start
// time with a duration, each clip's asset being a PlayableAsset; PlayableDirector plays them.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineClip
    {
        /// <summary>
        /// Unity's TimelineClip.ToLocalTime also applies the clip's time scale and clip-in offset,
        /// but this stub only subtracts start.
        /// </summary>
        public double start { get; set; }
        public double duration { get; set; } = 5.0;
        public double end => start + duration;
        public Object asset { get; set; }

        // timeline time to the clip's local time
        public double ToLocalTime(double time) => time - start;
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => m_Clips;

        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            var asset = ScriptableObject.CreateInstance<T>();
            double start = 0;
            foreach (var c in m_Clips) start = Math.Max(start, c.end);
            var clip = new TimelineClip { asset = asset, start = start };
            if (!double.IsInfinity(asset.duration) && asset.duration > 0) clip.duration = asset.duration;
            m_Clips.Add(clip);
            return clip;
        }

        public override double duration
        {
            get { double d = 0; foreach (var c in m_Clips) d = Math.Max(d, c.end); return d; }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return new PlayableBinding { streamName = name, sourceObject = this }; }
        }

        /// <summary>
        /// This stub returns an empty playable, while Unity's tracks build mixers for their clips.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Create(graph);
    }

    public class PlayableTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        /// <summary>
        /// The parent argument is ignored here: every track is added at the top level, while Unity
        /// nests it under the given group track.
        /// </summary>
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var track = ScriptableObject.CreateInstance<T>();
            track.name = name;
            m_Tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => m_Tracks;

        public override double duration
        {
            get { double d = 0; foreach (var t in m_Tracks) d = Math.Max(d, t.duration); return d; }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { foreach (var t in m_Tracks) foreach (var o in t.outputs) yield return o; }
        }

        /// <summary>
        /// This stub creates a bare playable, while Unity's TimelineAsset builds a timeline
        /// playable that drives every track.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Create(graph);
    }
}
