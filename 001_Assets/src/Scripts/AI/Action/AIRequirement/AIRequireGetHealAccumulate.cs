/*
 * Subscribes to the owner's HP changes on first check and adds up positive changes, becoming
 * satisfied once requirePoint is reached. HardReset unsubscribes.
 */
using UnityEngine;
using UnityEngine.Events;

public class AIRequireGetHealAccumulate : AIRequirement
{
	protected int lastSatisfiedNum;

	private bool bListening;

	private float currentPoint;

	public float requirePoint = 10f;

	protected override bool IsSatisfied()
	{
		if (!bListening)
		{
			aiInfo.owner.GetComponent<HPComponent>().OnModHP += OnModHP;
			bListening = true;
		}
		if (val)
		{
			// While satisfied, each check drains up to 10 points: 25 becomes 15, and 4 becomes 0.
			currentPoint -= ((currentPoint < 10f) ? currentPoint : 10f);
		}
		return base.IsSatisfied();
	}

	private void OnModHP(float value)
	{
		// Zero and negative changes are ignored.
		if (value > 0f)
		{
			currentPoint += value;
			if (currentPoint >= requirePoint)
			{
				val = true;
			}
		}
	}

	public override void Reset()
	{
		val = false;
		currentPoint = 0f;
		base.Reset();
	}

	public override void HardReset()
	{
		if (bListening)
		{
			aiInfo.owner.GetComponent<HPComponent>().OnModHP -= OnModHP;
			bListening = false;
		}
		base.HardReset();
	}
}
