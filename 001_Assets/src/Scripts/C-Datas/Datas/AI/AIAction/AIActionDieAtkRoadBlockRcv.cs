/*
 * After the base die-attack logic runs, the road block respawns at the same spot if a treasure
 * buff or a buff on the dying owner grants automatic recovery. The new road block is established
 * as a building, and every buff of the owner is copied onto it.
 */
using System.Linq;
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionDieAtkRoadBlockRcv : AIActionDieAttack
{
    public EPropId propId;

    public override void BeginAction()
    {
        base.BeginAction();
        //spawn
        if (BuffManager.Instance.OwnedTreasureBuff.Any(bf => (bf.id == EBuffId.tcbf_roadBlockAutoRcv))
            || aiInfo.ownerBuff.InBuff.Any(b => b.id == EBuffId.skbf_roadBlockAutoRcv))
        {
            var go = GameManager.Instance.Spawn(PropManager.GetPropGO(propId),
                aiInfo.owner.transform.position);
            go.GetComponent<Building>()?.Establish();
            //copy buff
            var bfComp = go.GetComponent<BuffComponent>();
            foreach (var b in aiInfo.ownerBuff.InBuff)
            {
                bfComp.AddBuff(b);
            }
        }
    }
}
