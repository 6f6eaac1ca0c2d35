/*
 * This timeline clip pauses the director while PlayerController.draggingCard is true. Once the
 * flag is false, it jumps to the clip's end and resumes. The first processed frame starts one MEC
 * coroutine that checks the static flag each frame.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.Playables;

public class SkipByExitPlaceBdMode : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<SkipByExitPlaceBdModeBehaviour>.Create(graph);
    }
}

public class SkipByExitPlaceBdModeBehaviour : PlayableBehaviour
{
    private PlayableDirector _director;
    private bool _init;

    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        _director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (!_init)
        {
            Timing.RunCoroutine((PauseUntilDone(playable)));
            _init = true;
        }

        base.ProcessFrame(playable, info, playerData);
    }

    private IEnumerator<float> PauseUntilDone(Playable playable)
    {
        _director.Pause();

        double initTime = _director.time;
        double duration = playable.GetDuration();

        while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
        {
            // If no card is being dragged at the first check, the clip is skipped straight away
            // rather than waited on.
            if (!PlayerController.draggingCard)
            {
                // The jump equals the time left in the clip. For example, a duration of 2 at a
                // clip time of 0.5 moves the director 1.5 ahead.
                _director.time += duration - playable.GetTime();
                break;
            }

            yield return float.NegativeInfinity;
        }

        _director.Resume();
    }
}
