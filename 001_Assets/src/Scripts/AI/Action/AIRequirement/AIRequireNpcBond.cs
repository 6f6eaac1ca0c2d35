/*
 * Satisfied when the home base holds a servant for every NPC listed in the bond matching bondId.
 */
using System.Linq;
using UnityEngine;

public class AIRequireNpcBond : AIRequirement
{
	public ENPCBond bondId = ENPCBond.none;
	protected override bool IsSatisfied()
	{
		NpcManager.FNPCBond fNPCBond = NpcManager.Instance.NPCBondList.Find((NpcManager.FNPCBond b) => b.id == bondId);
		// If no bond matches, val keeps its previous value.
		if (fNPCBond != null)
		{
			val = HomeBaseController.Instance.containServants.Count >= fNPCBond.bondNpcs.Count && fNPCBond.bondNpcs.All((EPropId id) => HomeBaseController.Instance.containServants.Find((Servant sv) => sv.id == id) != null);
		}
		return base.IsSatisfied();
	}
}
