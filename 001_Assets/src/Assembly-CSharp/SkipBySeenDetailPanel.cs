/*
 * This timeline clip pauses the director until the player has opened the detail view and then
 * closed it again. After that, it skips to the clip's end and resumes. The first processed frame
 * starts one MEC coroutine, which polls DetailController.IsShowDetail each frame.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.Playables;

public class SkipBySeenDetailPanel : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<SkipBySeenDetailPanelBehaviour>.Create(graph);
    }
}

public class SkipBySeenDetailPanelBehaviour : PlayableBehaviour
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
            Timing.RunCoroutine(PauseUntilUseSkill(playable));
            _init = true;
        }
        
        base.ProcessFrame(playable, info, playerData);
    }

    private IEnumerator<float> PauseUntilUseSkill(Playable playable)
    {
        _director.Pause();

        double initTime = _director.time;
        double duration = playable.GetDuration();
        // Records whether the detail view has been seen open. A view that is closed from the start
        // does not count, so the skip needs an open followed by a close.
        bool open = false;
        
        while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
        {
            if (open && !DetailController.IsShowDetail())
            {
                _director.time += duration - playable.GetTime();
                break;
            }

            if (!open && DetailController.IsShowDetail()) open = true;
            yield return float.NegativeInfinity;
        }
        
        _director.Resume();
    }
}
