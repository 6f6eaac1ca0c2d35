/*
 * This timeline clip pauses the director until CutsceneManager reports the configured flag id as
 * set, then skips past the rest of the clip and resumes. Setup waits for InteractEventManager's
 * blackBgMask RectTransform. The first frame it exists starts one MEC coroutine, which polls the
 * flag once per frame.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SkipByCutsceneFlag : PlayableAsset
{
    public CutsceneFlagId id;
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SkipByCutsceneFlagBehaviour>.Create(graph);
        // The id is copied from the asset onto the behaviour, because the behaviour's coroutine is
        // what reads it.
        playable.GetBehaviour().id = id;
        return playable;
    }
}

public class SkipByCutsceneFlagBehaviour : PlayableBehaviour
{
    public CutsceneFlagId id;
    private PlayableDirector _director;
    private bool _init;

    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        _director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (!InteractEventManager.Instance?.blackBgMask.GetComponent<RectTransform>()) return;
        if (!_init)
        {
            Timing.RunCoroutine(PauseUntilDone(playable));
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
            // A flag that was already set before the clip started is seen on the first check, so
            // the clip is skipped without waiting.
            if (CutsceneManager.GetFlagState(id))
            {
                _director.time += duration - playable.GetTime();
                break;
            }

            yield return float.NegativeInfinity;
        }

        _director.Resume();
    }
}
