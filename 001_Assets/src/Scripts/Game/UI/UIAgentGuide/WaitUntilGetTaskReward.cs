/*
 * Timeline clip that pauses the director until the task at taskId reports bGotRewards, then jumps
 * past the clip and resumes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using MEC;

public class WaitUntilGetTaskReward : PlayableAsset
{
	public Vector2Int taskId;
	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<WaitUntilGetTaskRewardBehaviour>.Create(graph);
		var behaviour = playable.GetBehaviour();
		behaviour.taskId = taskId;
		return playable;
	}
}

public class WaitUntilGetTaskRewardBehaviour : PlayableBehaviour
{
	public Vector2Int taskId;
	private PlayableDirector _director;
	private bool _init = false;
	
	public override void OnPlayableCreate(Playable playable)
	{
		base.OnPlayableCreate(playable);
		_director = playable.GetGraph().GetResolver() as PlayableDirector;
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		// Until TaskManager exists, nothing starts and the director plays on; the wait begins on
		// the first frame the manager is present.
		if (TaskManager.Instance == null)
		{
			return;
		}
		if (!_init)
		{
			Timing.RunCoroutine(PauseUntilDone(playable));
			_init = true;
		}
		
		base.ProcessFrame(playable, info, playerData);
	}
	
	IEnumerator<float> PauseUntilDone(Playable playable)
	{
		_director.Pause();
		var initTime = _director.time;
		var duration = playable.GetDuration();
		// With the director paused, its time normally stays at initTime, so the loop runs until
		// the reward flag is set or the director's object is deactivated.
		while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
		{
			if (TaskManager.Instance.GetTask(taskId).bGotRewards)
			{
				break;
			}
			yield return Timing.WaitForOneFrame;
		}
		_director.time += duration - playable.GetTime();
		_director.Resume();
	}
}
