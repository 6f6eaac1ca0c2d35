/*
 * Timeline clip that halts the director when the clip first runs. An MEC coroutine then polls for
 * a left mouse click and resumes the director when one arrives.
 */
using MEC;
using UnityEngine;
using UnityEngine.Playables;

public class PauseUntilClick : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<PauseUntilClickBehaviour>.Create(graph);

        return playable;
    }
}

public class PauseUntilClickBehaviour : PlayableBehaviour
{
    private PlayableDirector director;
    /// <summary>
    /// Set on the first ProcessFrame, so the pause and the coroutine start only once for each
    /// behaviour instance.
    /// </summary>
    private bool init = false;
    
    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (!init)
        {
            init = true;
            director.Pause();
            
            Timing.RunCoroutine(ContinueDetecting(), Segment.RealtimeUpdate);
        }
        
        base.ProcessFrame(playable, info, playerData);
    }

    private System.Collections.Generic.IEnumerator<float> ContinueDetecting()
    {
        // Re-checks on every step of the coroutine until the left mouse button goes down.
        yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
        director.Resume();
    }
}
