/*
 * Timeline clip that walks a character to targetPos while the director waits. The asset copies its
 * settings and resolves the DirectorController reference into the behaviour. On the first
 * processed frame the behaviour starts two MEC coroutines that share the _moveComplete flag.
 * MoveToTgt moves the transform at moveForce units per second, while PauseUntilDone keeps the
 * director paused until a click, a timeout or the end of the move, then snaps the character onto
 * the target and resumes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using MEC;

public class WaitGoPosition : PlayableAsset
{
	public Vector3 targetPos;
	public bool skipByClick = true;
	public string animName;
	public float moveForce;
	public float maxMoveTime = 5f;
	public ExposedReference<DirectorController> director;
	
	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<WaitGoPositionBehaviour>.Create(graph);
		var behaviour = playable.GetBehaviour();
		behaviour.targetPos = targetPos;
		behaviour.animName = animName;
		behaviour.moveForce = moveForce;
		behaviour.directorCtrl = director.Resolve(graph.GetResolver());
		behaviour.skipByClick = skipByClick;
		behaviour.maxMoveTime =  maxMoveTime;
		return playable;
	}
}

public class WaitGoPositionBehaviour : PlayableBehaviour
{
	public Vector3 targetPos;
	public bool skipByClick = true;
	public string animName;
	public float moveForce;
	public DirectorController directorCtrl;
	public float maxMoveTime;
	
	private PlayableDirector _director;
	private float _timer;
	/// <summary>
	/// Set by either coroutine; once true, every movement loop in MoveToTgt stops at its next
	/// check.
	/// </summary>
	private bool _moveComplete;
	private bool _init;
	
	public override void OnPlayableCreate(Playable playable)
	{
		base.OnPlayableCreate(playable);
		_director = playable.GetGraph().GetResolver() as PlayableDirector;
	}
	
	public override void OnBehaviourPlay(Playable playable, FrameData info)
	{
		base.OnBehaviourPlay(playable, info);
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		if (!_init)
		{
			Timing.RunCoroutine(PauseUntilDone(playable));
			_init = true;
			Timing.RunCoroutine(MoveToTgt());
		}
		
		base.ProcessFrame(playable, info, playerData);
	}

	IEnumerator<float> MoveToTgt()
	{
		var aiCtrl = directorCtrl.GetComponent<AIController>();
		if (aiCtrl)
		{
			var action = new AIActionPlayAnimLoop
			{
				AnimationName = aiCtrl.RunAnimName
			};
			aiCtrl.SetCurrentAction(action);
			aiCtrl.aiInfo.owner.SetFacing(targetPos.x);
		}

		var selfTrans = directorCtrl.transform;
		// When the target and the character are on opposite sides of x = 0 (product of the x
		// values below zero), the first leg walks to x = 0 at the current height; e.g. from x = -3
		// toward a target at x = 4. A character exactly at x = 0 skips this leg.
		var tgt = targetPos;
		if (tgt.x * directorCtrl.transform.position.x < 0)
		{
			tgt.x = 0;
			tgt.y = selfTrans.position.y;
			while ((selfTrans.position - tgt).magnitude > 0.1f && !_moveComplete)
			{
				selfTrans.position = Vector3.MoveTowards(selfTrans.position, tgt, moveForce * Time.deltaTime);
				yield return Timing.WaitForOneFrame;
			}
		}

		// The second leg keeps the current x and moves to the target's y and z; the third leg
		// closes the remaining distance, each leg ending within 0.1 units.
		tgt = targetPos;
		tgt.x = selfTrans.position.x;
		while ((selfTrans.position - tgt).magnitude > 0.1f && !_moveComplete)
		{
			selfTrans.position = Vector3.MoveTowards(selfTrans.position, tgt, moveForce * Time.deltaTime);
			yield return Timing.WaitForOneFrame;
		}

		tgt = targetPos;
		while ((selfTrans.position - tgt).magnitude > 0.1f && !_moveComplete)
		{
			selfTrans.position = Vector3.MoveTowards(selfTrans.position, tgt, moveForce * Time.deltaTime);
			yield return Timing.WaitForOneFrame;
		}
		
		aiCtrl?.aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
		_moveComplete = true;
	}
	
	IEnumerator<float> PauseUntilDone(Playable playable)
	{
		_director.Pause();
		var initTime = _director.time;
		var duration = playable.GetDuration();
		var startTime = Time.time;
		while (_director.gameObject.activeInHierarchy &&
		       _director.time - initTime < duration)
		{
			// A left-button release skips only when skipByClick is set; maxMoveTime counts
			// Time.time seconds from the coroutine's start, 5 by default.
			if ((Input.GetMouseButtonUp(0) && skipByClick) || Time.time - startTime > maxMoveTime ||  _moveComplete)
			{
				_moveComplete = true;
				break;
			}
			yield return Timing.WaitForOneFrame;
		}
		var aiCtrl = directorCtrl.GetComponent<AIController>();
		aiCtrl?.SetCurrentAction(null);
		// Snapping here gives the same final position whether the walk finished, timed out or was
		// skipped.
		directorCtrl.transform.position = targetPos;
		_director.time += duration - playable.GetTime();
		_director.Resume();
	}
}
