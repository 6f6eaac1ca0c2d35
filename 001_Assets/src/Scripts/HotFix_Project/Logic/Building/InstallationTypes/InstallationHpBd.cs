/*
 * Configures a neutral building from the NeutralBdData stored under its id. Establishing swaps in
 * the data's servant and raises max HP by the data's offset, and un-establishing takes the same
 * offset off again, so the two calls must stay paired.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class InstallationNeutralBd : Building
{
    public override void Establish(FLandInfo land = null)
    {
        NeutralBdData d = (NeutralBdData)CraftManager.Instance.InstallationDatasDict[id];

        CraftBarrack craftBarrack = GetComponent<CraftBarrack>();
        // The entry returned first is re-added under d.servantId with its value kept, and an empty
        // dictionary is left alone.
        if (craftBarrack.PropTimeNumDict.Count > 0)
        {
            var val = craftBarrack.PropTimeNumDict.First().Value;
            craftBarrack.PropTimeNumDict.Remove(craftBarrack.PropTimeNumDict.First().Key);
            craftBarrack.PropTimeNumDict.Add(d.servantId, val);
        }
        
        base.Establish(land);
        
        HPComponent hpc = GetComponent<HPComponent>();
        hpc.MaxHpOffset += d.bdMaxHpOffset;
    }

    public override void UnEstablish(bool moving = false)
    {
        base.UnEstablish(moving);

        NeutralBdData d = (NeutralBdData)CraftManager.Instance.InstallationDatasDict[id];
        HPComponent hpc = GetComponent<HPComponent>();
        hpc.MaxHpOffset -= d.bdMaxHpOffset;
    }
}
