/*
 * Clip behaviour that, for users outside group A, skips its own clip by moving the director to the
 * clip end on every frame.
 */
using UnityEngine;
using UnityEngine.Playables;

public class HideByGroupBBehaviour : PlayableBehaviour
{
    private PlayableDirector _director;
    
    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        // The graph's resolver is cast to the owning director once at creation, for use in
        // ProcessFrame.
        _director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (!SdkManager.isUserGroupA)
        {
            var dur = playable.GetDuration();
            _director.time += dur - playable.GetTime();

        }
        base.ProcessFrame(playable, info, playerData);
    }
}
