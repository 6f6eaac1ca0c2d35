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
			HPComponent component = aiInfo.owner.GetComponent<HPComponent>();
			component.OnModHP = (UnityAction<float>)System.Delegate.Combine(component.OnModHP, new UnityAction<float>(OnModHP));
			bListening = true;
		}
		if (val)
		{
			currentPoint -= ((currentPoint < 10f) ? currentPoint : 10f);
		}
		return base.IsSatisfied();
	}

	private void OnModHP(float value)
	{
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
			HPComponent component = aiInfo.owner.GetComponent<HPComponent>();
			component.OnModHP = (UnityAction<float>)System.Delegate.Remove(component.OnModHP, new UnityAction<float>(OnModHP));
			bListening = false;
		}
		base.HardReset();
	}
}
