/*
 * Gull that gets stronger each time it dies and is re-enabled: dieCount scales the HP and
 * move-speed buffs applied on enable. It records the first position at which its center is over
 * land, and on death drops the coins it stole.
 */
using Framework;
using HotFix.Misc;
using UnityEngine;

public class Gull : Prop
{
	public int stealAmount = 5;
	private HPComponent hpComp;

	[HideInInspector]
	public int actualSteal;

	public Vector3 landingPos;
	protected int dieCount = 0;

	public float hpBuffVal;
	public float spdBuffVal;

	protected void OnEnable()
	{
		if (!hpComp)
		{
			hpComp = GetComponent<HPComponent>();
		}

		if (hpComp)
		{
			hpComp.OnDie += HpComp_OnDie;
		}

		landingPos = new Vector3();
		actualSteal = 0;
		// Example: hpBuffVal 1.2 with dieCount 2 gives 1 + 0.2 × 2 = 1.4, and with dieCount 0 both
		// buffs are 1.
		GetComponent<BuffComponent>().AddBuff(EBuffId.basebf_maxHpScale, 1 + (hpBuffVal - 1) * dieCount, 999);
		GetComponent<BuffComponent>().AddBuff(EBuffId.basebf_moveSpdMod, 1 + (spdBuffVal - 1) * dieCount, 999);
	}

	protected void OnDisable()
	{
		if (hpComp)
		{
			hpComp.OnDie -= HpComp_OnDie;
		}
	}

	private void OnDestroy()
	{
		dieCount = 0;
	}

	protected void Update()
	{
		// The zero vector marks "not landed yet", so only the first on-land position is stored.
		if (landingPos == new Vector3() && LandManager.Instance.IsOnLand(transform.GetCenter()))
		{
			landingPos = transform.GetCenter();
		}
	}

	protected void HpComp_OnDie(FHitInfo info)
	{
		SpawnContains();
		// Drops actualSteal coins, a value that OnEnable resets to 0.
		ItemManager.Instance.SpawnItem(EPropId.misc_coin, transform.GetCenter(), new Vector3(), actualSteal, 30f);
		dieCount++;
	}
}
