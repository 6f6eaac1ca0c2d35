/*
 * Per-clip dialog behaviour holding the text and image index copied in by DialogAsset. It logs the
 * clip length on start, jumps the director to the clip end on a left click, and in play mode logs
 * when a pause reaches the clip end.
 */
using UnityEngine;
using UnityEngine.Playables;

//自定义的轨道片段逻辑
public class DialogBehaviour : PlayableBehaviour
{
    public string dialogContent;
    
    public int dialogImgIndex;
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        Debug.Log(playable.GetDuration());
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (Input.GetMouseButtonDown(0)) //参数0表示鼠标左键
        {
            //当用户点击鼠标左键的时候，让播放时间停留在对话结束的当前时间
            var director = playerData as PlayableDirector;
            if (director != null)
            {
                // Adds the clip's remaining time to the director's time. For example, a director
                // at 10 s with clip length 3 s and clip time 1 s moves to 12 s, the end of the
                // clip. This only happens when the track binding is a PlayableDirector.
                director.time = director.time + (playable.GetDuration() - playable.GetTime());
            }
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (!Application.isPlaying)
            return;
      
        var duration = playable.GetDuration();
        var curTime = playable.GetTime();
        var nextTime = curTime + info.deltaTime;

        if (info.effectivePlayState == PlayState.Paused && nextTime > duration || Mathf.Approximately((float)curTime, (float)duration))
        {
            Debug.Log("Clip done!");
        }
    }
}
