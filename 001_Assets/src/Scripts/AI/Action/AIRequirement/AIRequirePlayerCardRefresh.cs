/*
 * Listens to the static card-refresh event and latches true when it fires, until Reset clears it.
 * Pause unsubscribes.
 */
using UnityEngine.Events;

public class AIRequirePlayerCardRefresh : AIRequirement
{
	public bool bRegisted;

	protected override bool IsSatisfied()
	{
		// Subscribing here too covers checks made before any Reset.
		if (!bRegisted)
		{
			RefreshBdBtn.OnRefreshCards += RefreshCard;
			bRegisted = true;
		}
		return base.IsSatisfied();
	}

	public override void Reset()
	{
		if (!bRegisted)
		{
			RefreshBdBtn.OnRefreshCards += RefreshCard;
			bRegisted = true;
		}
		val = false;
		base.Reset();
	}

	public override void Pause()
	{
		if (bRegisted)
		{
			RefreshBdBtn.OnRefreshCards -= RefreshCard;
			bRegisted = false;
		}
		base.Pause();
	}

	private void RefreshCard()
	{
		val = true;
	}
}
