/*
 * Satisfied when the owner's cached EnergyComponent holds at least percent of its maximum energy;
 * with no component it is false.
 */
using UnityEngine;

public class AIRequireEnergyMoreThan : AIRequirement
{
	[Range(0f, 1f)]
	public float percent;

	protected EnergyComponent engyComp;

	protected override bool IsSatisfied()
	{
		if (!engyComp)
		{
			engyComp = aiInfo.owner.GetComponent<EnergyComponent>();
		}
		if ((bool)engyComp && engyComp.Energy / engyComp.MaxEnergy >= percent)
		{
			val = true;
		}
		else
		{
			val = false;
		}
		return base.IsSatisfied();
	}
}
