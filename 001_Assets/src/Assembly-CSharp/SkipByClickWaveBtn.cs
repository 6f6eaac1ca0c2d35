/*
 * This timeline clip jumps the director to the clip's end once WaveManager reports a next-wave
 * button press, without pausing. The preClick setting chooses between the pre-click event and the
 * click event. OnPlayableCreate subscribes after a 0.5 delay through UpdateEx.DelayRun.
 * ProcessFrame checks the flag on each frame the clip plays and unsubscribes after the jump.
 */
using MEC;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SkipByClickWaveBtn : PlayableAsset
{
    public bool preClick;
    
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SkipByClickWaveBtnBehaviour>.Create(graph);
        // OnPlayableCreate runs inside Create, before this assignment. Its delayed callback reads
        // preClick later, so it sees this value.
        playable.GetBehaviour().preClick = preClick;
        return playable;
    }
}

public class SkipByClickWaveBtnBehaviour : PlayableBehaviour
{
    private PlayableDirector director;
    public bool preClick;
    private bool click;

    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        director = playable.GetGraph().GetResolver() as PlayableDirector;
        UpdateEx.DelayRun(0.5f, () =>
        {
            if (WaveManager.Instance && preClick)
            {
                WaveManager.Instance.OnPreClickNextWaveBtn += OnClick;
                return;
            }

            if (WaveManager.Instance && !preClick)
            {
                WaveManager.Instance.OnClickNextWaveBtn += OnClick;
            }
        });
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        double duration = playable.GetDuration();
        double time = playable.GetTime();

        if (click && director != null)
        {
            click = false;
            // Skips the clip's remaining time. Afterwards, the handler is removed from the same
            // event that preClick selected when subscribing.
            director.time += duration - time;

            if (WaveManager.Instance && preClick)
                WaveManager.Instance.OnPreClickNextWaveBtn -= OnClick;
            else if (WaveManager.Instance && !preClick)
                WaveManager.Instance.OnClickNextWaveBtn -= OnClick;
        }

        base.ProcessFrame(playable, info, playerData);
    }

    private void OnClick()
    {
        click = true;
    }
}
