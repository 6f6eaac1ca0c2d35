/*
 * Clip behaviour that, on its first frame, pauses the director and waits until BuildManager's
 * newBuilding state matches active. It then jumps to the clip end and resumes.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.Playables;

public class SkipByBuildModeBehaviour : PlayableBehaviour
{
    public bool active = false;
    private PlayableDirector _director;

    private bool _init = false;
    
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
        var initTime = _director.time;
        var duration = playable.GetDuration();
        
        // The director is paused, so its time only changes if something else sets it. The loop
        // also ends when the director's object goes inactive, and in every case the director is
        // resumed afterwards.
        while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
        {
            var newSkill = BuildManager.Instance?.newBuilding;
            // When active is true this waits for newBuilding to be set; when false it waits for
            // newBuilding to be null. Nothing is skipped while BuildManager.Instance is missing.
            if (BuildManager.Instance && (newSkill != null) == active)
            {
                _director.time += duration - playable.GetTime();
                break;
            }

            yield return float.NegativeInfinity;
        }
        
        _director.Resume();
    }
}
