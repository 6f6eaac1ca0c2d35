/*
 * Moves the first entry of the barrack's spawn table onto this camp's configured servant before
 * establishing, then applies the hire price.
 */
using System.Linq;
using Framework.Data;
using HotFix.Modules.MercenaryFactory;

public class InstallationMercenary : Building
{
	public override void Establish(FLandInfo land = null)
	{
		var config = (MercenaryCampData)CraftManager.Instance.InstallationDatasDict[id];
		var barrack = GetComponent<CraftBarrack>();
		bool hadAssigned = barrack.PropTimeNumDict.ContainsKey(config.servantId);

		// The first entry's value is copied to the servant key. If that key was new, the old first
		// key is removed, so the entry is in effect renamed. The table must not be empty.
		barrack.PropTimeNumDict[config.servantId] = barrack.PropTimeNumDict.First().Value;

		if (!hadAssigned)
		{
			barrack.PropTimeNumDict.Remove(barrack.PropTimeNumDict.First().Key);
		}

		base.Establish(land);
		barrack.price = config.hirePrice;
	}
}
