/*
 * This timeline clip pauses the director until the UIItemDisplayPanel of UIManager.Instance raises
 * OnConfirm, then skips to the clip's end and resumes. On the first processed frame, the behaviour
 * subscribes OnClick to that event and starts a MEC coroutine. The handler only sets _click; the
 * coroutine polls it each frame and unsubscribes once it sees it.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SkipByConfirmItemDisplay : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<SkipByConfirmItemDisplayBehaviour>.Create(graph);
    }
}

public class SkipByConfirmItemDisplayBehaviour : PlayableBehaviour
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
        if (!_init)
        {
            if (UIManager.Instance)
            {
                UIManager.Instance.UIItemDisplayPanel.OnConfirm += OnClick;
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

        // The loop also ends without a skip if the director's object goes inactive or the
        // director's time has already moved a full clip length from where the pause began.
        while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
        {
            if (_click)
            {
                _director.time += duration - playable.GetTime();
                if (UIManager.Instance) UIManager.Instance.UIItemDisplayPanel.OnConfirm -= OnClick;
                break;
            }

            yield return float.NegativeInfinity;
        }

        _click = false;
        _director.Resume();
    }
}
