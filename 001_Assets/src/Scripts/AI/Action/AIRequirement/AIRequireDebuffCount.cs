/*
 * Collects the distinct debuff ids seen on the owner. It is satisfied once per newly seen id, or
 * once count distinct ids have been seen.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIRequireDebuffCount : AIRequirement
{
	public bool requireNewDbf;

	public int count;

	public float resetInterval;

	private HashSet<EBuffId> _debuffIds;

	private int _deltaDbfCount;

	private float _timestamp;

	protected override bool IsSatisfied()
	{
		if (_debuffIds == null)
		{
			_debuffIds = new HashSet<EBuffId>();
		}
		if (_timestamp == 0f)
		{
			_timestamp = Time.time;
		}
		if (requireNewDbf && resetInterval > 0f && Time.time - _timestamp > resetInterval)
		{
			_timestamp = Time.time;
			_debuffIds.Clear();
		}
		int prevDebuffCount = _debuffIds.Count;
		foreach (FBuff item in aiInfo.ownerBuff.InBuff)
		{
			if (!_debuffIds.Contains(item.id) && item.tags.Contains(FBuff.Tag.debuff))
			{
				_debuffIds.Add(item.id);
			}
		}
		if (requireNewDbf)
		{
			// Each new id adds one credit and each true result spends one, so two new debuffs give
			// true on two successive checks.
			_deltaDbfCount += _debuffIds.Count - prevDebuffCount;
			if (_deltaDbfCount > 0)
			{
				val = true;
				_deltaDbfCount--;
			}
			else
			{
				val = false;
			}
		}
		else
		{
			// Only requireNewDbf mode clears the set, so expired debuffs still count here.
			val = _debuffIds.Count >= this.count;
		}
		return base.IsSatisfied();
	}
}
