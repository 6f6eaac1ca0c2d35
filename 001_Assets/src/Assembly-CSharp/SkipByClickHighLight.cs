/*
 * This timeline clip holds the director paused until InteractEventManager raises OnClickHighlight,
 * then skips to the clip's end and resumes. Setup waits until a blackBgMask RectTransform can be
 * found. On the first frame where it exists, the behaviour subscribes OnClick and starts a MEC
 * coroutine, which polls the flag that handler sets and unsubscribes once it sees it.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SkipByClickHighLight : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<SkipByClickHighLightBehaviour>.Create(graph);
    }
}

public class SkipByClickHighLightBehaviour : PlayableBehaviour
{
    private PlayableDirector _director;
    private bool _click;
    private bool _init;

    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        _director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {

        // Returns early while the manager or the mask's RectTransform is missing. This leaves
        // _init false, so the subscription and coroutine are tried again on a later frame.
        if (!InteractEventManager.Instance?.blackBgMask.GetComponent<RectTransform>()) return;
        if (!_init)
        {
            if (InteractEventManager.Instance)
            {
                InteractEventManager.Instance.OnClickHighlight += OnClick;
            }
            Timing.RunCoroutine(PauseUntilDone(playable));
            _init = true;
        }
        
        
        base.ProcessFrame(playable, info, playerData);
    }

    private void OnClick()
    {
        _click = true;
    
}

private IEnumerator<float> PauseUntilDone(Playable playable)
    {
        _director.Pause();

        double initTime = _director.time;
        double duration = playable.GetDuration();

        while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
        {
            if (_click)
            {
                if (InteractEventManager.Instance)
                {
                    InteractEventManager.Instance.OnClickHighlight -= OnClick;
                }
                // Advances by what is left of the clip. For example, a duration of 4 at a clip
                // time of 1.5 gives a jump of 2.5.
                _director.time += duration - playable.GetTime();
                break;
            }

            yield return float.NegativeInfinity;
        }

        _click = false;
        _director.Resume();
    }
}
