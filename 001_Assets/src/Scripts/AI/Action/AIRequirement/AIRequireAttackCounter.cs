/*
 * Counts the owner's switches to an AIActionSpineAttack through OnSetNewAction. It subscribes on
 * first use, unsubscribes on Pause, and is satisfied on every requireMod-th count.
 */
using UnityEngine.Events;

public class AIRequireAttackCounter : AIRequirement
{
	public int requireMod = 1;

	public int counterOffset;

	private int counter;

	private bool bRegisted;

	protected override bool IsSatisfied()
	{
		if (!bRegisted && aiInfo != null)
		{
			aiInfo.owner.OnSetNewAction += SetAction;
			bRegisted = true;
		}
		if (bRegisted)
		{
			// With requireMod 3 and counterOffset 1, two attacks give (2+1)%3 == 0, so the result
			// is true.
			val = (counter + counterOffset) % requireMod == 0;
		}
		return base.IsSatisfied();
	}

	public override void Reset()
	{
		if (!bRegisted && aiInfo != null)
		{
			aiInfo.owner.OnSetNewAction += SetAction;
			bRegisted = true;
			counter = 0;
		}
		base.Reset();
	}

	public override void Pause()
	{
		if (bRegisted)
		{
			aiInfo.owner.OnSetNewAction -= SetAction;
			bRegisted = false;
			counter = 0;
		}
		base.Pause();
	}

	private void SetAction(AIAction action)
	{
		if (action is AIActionSpineAttack)
		{
			counter++;
		}
	}
}
