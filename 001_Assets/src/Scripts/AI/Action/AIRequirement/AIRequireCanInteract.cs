/*
 * Satisfied only when the owner has an Interactable component whose canInteract flag is set.
 */
using UnityEngine;

public class AIRequireCanInteract : AIRequirement
{
	protected override bool IsSatisfied()
	{
		val = (bool)aiInfo.owner.GetComponent<Interactable>() && aiInfo.owner.GetComponent<Interactable>().canInteract;
		return base.IsSatisfied();
	}
}
