/*
 * Clip behaviour that logs the clip duration when it starts playing and, in play mode only, logs
 * when a pause lands at or past the clip's end.
 */
using UnityEngine;
using UnityEngine.Playables;

//自定义的轨道片段逻辑
public class CustomPlayableBehaviour : PlayableBehaviour
{
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        Debug.Log(playable.GetDuration());
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (!Application.isPlaying)
            return;
      
        var duration = playable.GetDuration();
        var curTime = playable.GetTime();
        var nextTime = curTime + info.deltaTime;

        // The && is evaluated before the ||. For example, with duration 2.0, time 1.98 and
        // deltaTime 0.033, nextTime is 2.013, so a pause at this point counts as the end.
        if (info.effectivePlayState == PlayState.Paused && nextTime > duration || Mathf.Approximately((float)curTime, (float)duration))
        {
            Debug.Log("Clip done!");
        }
    }
}
