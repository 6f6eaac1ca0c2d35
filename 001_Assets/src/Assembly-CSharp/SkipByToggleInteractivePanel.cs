/*
 * This timeline clip pauses the director until the active setting matches whether any
 * UIInteractivePanel is among UIManager.Instance's active panels. Then it skips to the clip's end
 * and resumes. Setup waits for UIManager.Instance to exist. After that, the first frame starts one
 * MEC coroutine that checks the panel list each frame.
 */
using MEC;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SkipByToggleInteractivePanel : PlayableAsset
{
    public bool active;
    
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SkipByToggleInteractivePanelBehaviour>.Create(graph);
        playable.GetBehaviour().active = active;
        return playable;
    }
}

public class SkipByToggleInteractivePanelBehaviour : PlayableBehaviour
{
    private PlayableDirector _director;
    public bool active;
    private bool _init;

    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        _director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Returning here leaves _init false, so the coroutine starts only once the manager exists
        // for its loop to read.
        if (UIManager.Instance == null) return;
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
            // When active is true, this waits for such a panel to open. When it is false, it waits
            // for every such panel to close.
            if (UIManager.Instance.ActiveUIPanelList.Any(u => u is UIInteractivePanel) == active)
            {
                _director.time += duration - playable.GetTime();
                break;
            }

            yield return float.NegativeInfinity;
        }

        _director.Resume();
    }
}
