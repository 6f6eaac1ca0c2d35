using UnityEngine.Events;

public class AIRequirePlayerCardRefresh : AIRequirement
{
	public bool bRegisted;

	protected override bool IsSatisfied()
	{
		if (!bRegisted)
		{
			RefreshBdBtn.OnRefreshCards = (UnityAction)System.Delegate.Combine(RefreshBdBtn.OnRefreshCards, new UnityAction(RefreshCard));
			bRegisted = true;
		}
		return base.IsSatisfied();
	}

	public override void Reset()
	{
		if (!bRegisted)
		{
			RefreshBdBtn.OnRefreshCards = (UnityAction)System.Delegate.Combine(RefreshBdBtn.OnRefreshCards, new UnityAction(RefreshCard));
			bRegisted = true;
		}
		val = false;
		base.Reset();
	}

	public override void Pause()
	{
		if (bRegisted)
		{
			RefreshBdBtn.OnRefreshCards = (UnityAction)System.Delegate.Remove(RefreshBdBtn.OnRefreshCards, new UnityAction(RefreshCard));
			bRegisted = false;
		}
		base.Pause();
	}

	private void RefreshCard()
	{
		val = true;
	}
}
