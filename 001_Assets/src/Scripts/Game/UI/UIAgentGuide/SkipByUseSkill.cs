/*
 * Timeline clip that holds its director until the player uses a given skill. On the first
 * processed frame, a MEC coroutine pauses the director and polls once per frame; when the matching
 * skill reports bCooldown, it jumps to the clip's end and resumes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using MEC;

public class SkipByUseSkill : PlayableAsset
{
	public ESkillId id;
	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<SkipByUseSkillBehaviour>.Create(graph);
		var behaviour = playable.GetBehaviour();
		behaviour.id = id;
		return playable;
	}
}

public class SkipByUseSkillBehaviour : PlayableBehaviour
{
	public ESkillId id;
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
	
	IEnumerator<float> PauseUntilUseSkill(Playable playable)
	{
		_director.Pause();
		var initTime = _director.time;
		var duration = playable.GetDuration();
		// With no skill manager or no skill of this id, tgSkill is null and the wait only ends
		// when the director's object leaves the hierarchy.
		var tgSkill = SkillManager.Instance?.SkillList?.FirstOrDefault(s => s.id == id);
		while (_director.gameObject.activeInHierarchy && _director.time - initTime < duration)
		{
			if (tgSkill != null && tgSkill.bCooldown)
			{
				// Adds the remaining clip time; e.g. a 2 s clip at local time 0.3 moves the
				// director forward 1.7 s to the clip's end.
				_director.time += duration - playable.GetTime();
				break;
			}
			
			yield return Timing.WaitForOneFrame;
		}
		_director.Resume();
	}
}
