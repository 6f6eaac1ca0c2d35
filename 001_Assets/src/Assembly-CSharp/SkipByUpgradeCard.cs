/*
 * This timeline clip pauses the director until TrainCamp.OnUpgrade fires, then skips to the clip's
 * end and resumes. Setup waits for InteractEventManager's blackBgMask RectTransform. On the first
 * frame it exists, the behaviour subscribes OnUpgradeCard and starts a MEC coroutine that polls
 * the flag that handler sets.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SkipByUpgradeCard : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<SkipByUpgradeCardBehaviour>.Create(graph);
    }
}

public class SkipByUpgradeCardBehaviour : PlayableBehaviour
{
    private PlayableDirector _director;
    private bool _ug;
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
            TrainCamp.OnUpgrade += OnUpgradeCard;
            Timing.RunCoroutine(PauseUntilDone(playable));
            _init = true;
        }
        
        base.ProcessFrame(playable, info, playerData);
    }

    /// <summary>
    /// The team and card arguments are ignored, so any upgrade sets the flag.
    /// </summary>
    private void OnUpgradeCard(ETeamId teamId, EPropId cardId)
    {
        _ug = true;
    
}

private IEnumerator<float> PauseUntilDone(Playable playable)
    {
        _director.Pause();

        double initTime = _director.time;
        double duration = playable.GetDuration();

        while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
        {
            if (_ug)
            {
                // The flag is cleared and the handler unsubscribed before the jump, so later
                // upgrades no longer reach this behaviour.
                _ug = false;
                TrainCamp.OnUpgrade -= OnUpgradeCard;
                _director.time += duration - playable.GetTime();
                break;
            }

            yield return float.NegativeInfinity;
        }

        _director.Resume();
    }
}
