/*
 * This timeline clip pauses the director while waiting on WaveInfo.ShowDetailPanel, then skips any
 * clip time that is left and resumes. With skipByShow, the coroutine waits for the panel to be
 * shown, capped at 10 seconds of unscaled time. Without it, the coroutine waits for the panel to
 * be hidden.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SkipBySeenBossTips : PlayableAsset
{
    public bool skipByShow;
    
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SkipBySeenBossTipsBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();
        behaviour.skipByShow = skipByShow;
        return playable;
    }
}

public class SkipBySeenBossTipsBehaviour : PlayableBehaviour
{
    public bool skipByShow;
    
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
            Timing.RunCoroutine(PauseUntilCloseTipPanel(playable));
            _init = true;
        }
        
        base.ProcessFrame(playable, info, playerData);
    }

    private IEnumerator<float> PauseUntilCloseTipPanel(Playable playable)
    {
        _director.Pause();

        double initTime = _director.time;
        float initUnscaleTime = Time.unscaledTime;
        double duration = playable.GetDuration();
        
        if (skipByShow)
        {
            while (true)
            {
                // Yields before checking, so the earliest exit is one frame after the pause.
                // Unscaled time keeps the 10 second cap counting even when timeScale is 0.
                yield return float.NegativeInfinity;
                if (!(_director.gameObject.activeInHierarchy && _director.time - initTime < duration &&
                      !WaveInfo.ShowDetailPanel) || Time.unscaledTime - initUnscaleTime >= 10) break;
            };
        }
        else
        {
            do
            {
                yield return float.NegativeInfinity;
            } while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration && WaveInfo.ShowDetailPanel);
        }

        // Skips only if the wait has not already carried the director past the clip. For example,
        // with initTime 5 and duration 3, a time of 6 jumps ahead, while a time of 8 does nothing.
        if (_director.time - initTime < duration)
        {
            _director.time += duration - playable.GetTime();
        }

        _director.Resume();
    }
}
