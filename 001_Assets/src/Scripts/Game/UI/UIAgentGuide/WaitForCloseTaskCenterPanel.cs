/*
 * Same tail loop as WaitByLoop, with a default fraction of 0.6, but the clip is skipped to its end
 * as soon as UIMainTaskPanel is no longer active.
 */
using UnityEngine;
using UnityEngine.Playables;

public class WaitForCloseTaskCenterPanel : PlayableAsset
{
	public float loopEndPointPctg = 0.6f;
	
	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<WaitForCloseTaskCenterPanelBehaviour>.Create(graph);
		var behaviour = playable.GetBehaviour();
		behaviour.loopEndPointPctg = loopEndPointPctg;
		return playable;
	}
}

public class WaitForCloseTaskCenterPanelBehaviour : PlayableBehaviour
{
	public float loopEndPointPctg = 0.6f;
	private PlayableDirector director;
	
	public override void OnPlayableCreate(Playable playable)
	{
		base.OnPlayableCreate(playable);
		director = playable.GetGraph().GetResolver() as PlayableDirector;
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		var duration = playable.GetDuration();
		var time = playable.GetTime();

		// The jump adds the remaining clip time, so the director lands at the clip's end; the time
		// / duration < 1 guard keeps it from firing once the clip is finished.
		if (!UIManager.Instance.UIMainTaskPanel.bActive && time / duration < 1)
		{
			director.time += playable.GetDuration() - playable.GetTime();
		}
		
		if (time / duration >= loopEndPointPctg && time/duration <= 1d)
		{
			var secondTime = time * 0.9;
			director.time -= secondTime;
		}
		
		base.ProcessFrame(playable, info, playerData);
	}
}
