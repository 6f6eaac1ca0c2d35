// Stand-in for Timeline Ez Events (Bizzini): the event object a timeline clip passes to the method it
// calls, linking the clip and the director that plays it. The timeline assets that would make these are
// not in the code: whoever plays a timeline builds them.
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Bizzini.TimelineEzEvents
{
    public class EzEventsClip
    {
        public TimelineClip LinkedTimelineClip;
    }

    public class EzEvent
    {
        public EzEventsClip LinkedEzClip;
        public PlayableDirector LinkedPlayableDirector;
    }
}
