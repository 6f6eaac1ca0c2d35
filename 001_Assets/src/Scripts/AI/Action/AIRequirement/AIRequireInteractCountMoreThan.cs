/*
 * Satisfied when the owner's Interactable has been interacted with at least requireCount times.
 */
using UnityEngine;

public class AIRequireInteractCountMoreThan : AIRequirement
{
	public int requireCount;
	protected override bool IsSatisfied()
	{
		val = (bool)aiInfo.owner.GetComponent<Interactable>() && aiInfo.owner.GetComponent<Interactable>().interactCount >= requireCount;
		return base.IsSatisfied();
	}
}
