/*
 * Reports whether the fake home base, if present, or else the HomeBaseController's base, is alive;
 * with neither, val keeps its previous value.
 */
using UnityEngine;

public class AIRequireHomebaseAlive : AIRequirement
{
	protected override bool IsSatisfied()
	{
		if ((bool)GameManager.Instance.FakeHomeBase)
		{
			val = GameManager.Instance.FakeHomeBase.GetComponent<HPComponent>().IsAlive();
		}
		else if ((bool)HomeBaseController.Instance)
		{
			val = HomeBaseController.Instance.HpComp.IsAlive();
		}
		return base.IsSatisfied();
	}
}
