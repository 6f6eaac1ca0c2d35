// Stand-in for Timeline Ez Events (Bizzini): a timeline clip that calls a method, by its name and with its
// arguments, on a component of the object its track is bound to, as the clip starts; and the event object a
// clip passes to the method it calls, linking the clip and the director that plays it.
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Bizzini.TimelineEzEvents
{
    public class EzEventsClip : PlayableAsset
    {
        public TimelineClip LinkedTimelineClip;
        public string methodName;
        public object[] arguments = new object[0];

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<EzEventsBehaviour>.Create(graph);
            playable.GetBehaviour().clip = this;
            return playable;
        }
    }

    public class EzEventsBehaviour : PlayableBehaviour
    {
        public EzEventsClip clip;
        bool _called;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (_called || !(playerData is GameObject bound)) return;
            _called = true;
            var types = clip.arguments.Select(a => a.GetType()).ToArray();
            foreach (var component in bound.GetComponents<Component>())
            {
                var method = component.GetType().GetMethod(clip.methodName, types);
                if (method == null) continue;
                method.Invoke(component, clip.arguments);
                return;
            }
            Debug.LogError($"Ez Events: no method {clip.methodName} on {bound.name}");
        }
    }

    public class EzEvent
    {
        public EzEventsClip LinkedEzClip;
        public PlayableDirector LinkedPlayableDirector;
    }
}
