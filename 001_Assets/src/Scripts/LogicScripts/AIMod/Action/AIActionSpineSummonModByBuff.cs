/*
 * Raises each summon's max HP percentage by every cardbf_decoyMaxHPOffset buff on the summoner. It
 * works through the ModSummon hook, which runs after spawning and before registration.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIActionSpineSummonModByBuff : AIActionSpineSummon
{
    public List<EBuffId> TriggerBuffs = new List<EBuffId>();

    public override void ModSummon(ref Transform smmnn)
    {

        // Only a null TriggerBuffs list disables this; its contents are not consulted.
        if (TriggerBuffs != null)
        {
            foreach (var bf in aiInfo.ownerBuff.InBuff)
            {
                if (bf.id == EBuffId.cardbf_decoyMaxHPOffset)
                {
                    HPComponent hpComp = smmnn.GetComponent<HPComponent>();
                    if (hpComp != null)
                    {
                        // Values add up, so two 0.2 buffs add 0.4 to MaxHpPctgOffset; summons
                        // without an HPComponent are skipped.
                        hpComp.MaxHpPctgOffset += bf.val;
                    }
                }
            }
        
        }

        base.ModSummon(ref smmnn);
    }
}
