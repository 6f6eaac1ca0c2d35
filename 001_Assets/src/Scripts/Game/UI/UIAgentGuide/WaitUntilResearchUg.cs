/*
 * Tail-looping clip like WaitByLoop that ends once the player performs an upgrade. At creation the
 * behaviour subscribes to CraftManager.OnUpgradePlayer, if a manager exists then. The handler
 * raises a flag that UpdateEx clears again in the next frame's late update. When ProcessFrame sees
 * the flag, it jumps the director to the clip's end and unsubscribes.
 */
using UnityEngine;
using UnityEngine.Playables;

public class WaitUntilResearchUg : PlayableAsset
{
	public float loopEndPointPctg = 0.6f;
	
	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<WaitUntilResearchUgBehaviour>.Create(graph);
		var behaviour = playable.GetBehaviour();
		behaviour.loopEndPointPctg = loopEndPointPctg;
		return playable;
	}
}

public class WaitUntilResearchUgBehaviour : PlayableBehaviour
{
	public float loopEndPointPctg;
	private PlayableDirector director;
	bool upgrade;
	
	public override void OnPlayableCreate(Playable playable)
	{
		base.OnPlayableCreate(playable);
		director = playable.GetGraph().GetResolver() as PlayableDirector;
		if (CraftManager.Instance)
		{
			CraftManager.Instance.OnUpgradePlayer += OnUgPlayer;
		}
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		var duration = playable.GetDuration();
		var time = playable.GetTime();
		if (upgrade && time / duration < 1)
		{
			director.time += playable.GetDuration() - playable.GetTime();
			if (CraftManager.Instance)
			{
				CraftManager.Instance.OnUpgradePlayer -= OnUgPlayer;
			}
		}
		
		if (time / duration >= loopEndPointPctg && time/duration <= 1d)
		{
			var secondTime = time * 0.9;
			director.time -= secondTime;
		}
		
		base.ProcessFrame(playable, info, playerData);
	}

	void OnUgPlayer(EPlayerUpgrade id)
	{
		upgrade = true;
		// The flag lives for about one frame, so an upgrade is only noticed if ProcessFrame runs
		// before the reset.
		UpdateEx.NextFrameRun(()=> upgrade=false, UpdateEx.UpdateType.Late, UpdateEx.TimeType.Default, UpdateEx.InstanceType.Default);
	}
}
