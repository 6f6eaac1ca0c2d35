/*
 * Replaces the owner with a newly spawned swapPropId prop under the same parent. The owner's
 * barrack or home-base membership, its buffs and its building registration move to the new object,
 * and then the original is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionSwapProp : AIAction
{
    public EPropId swapPropId = EPropId.none;

    public override void BeginAction()
    {
        base.BeginAction();

        var go = GameManager.Instance.Spawn(PropManager.GetPropGO(swapPropId),
               aiInfo.owner.transform.position, aiInfo.owner.transform.parent);

        var serv = go.GetComponent<Servant>();

        if (aiInfo.ownerServant && aiInfo.ownerServant.barrack)
        {
            // This happens before the spawned servant is added, whether or not the spawned object
            // is a servant.
            aiInfo.ownerServant.barrack.containServants.Remove(aiInfo.ownerServant);
        }
        if (serv)
        {
            if(aiInfo.ownerServant && aiInfo.ownerServant.barrack)
            {
                // The entry stored under the old servant's id is re-keyed to the new servant's id.
                var tempTimeNum = aiInfo.ownerServant.barrack.PropTimeNumDict[aiInfo.ownerServant.id];
                aiInfo.ownerServant.barrack.PropTimeNumDict.Add(serv.id, tempTimeNum);
                aiInfo.ownerServant.barrack.PropTimeNumDict.Remove(aiInfo.ownerServant.id);

                aiInfo.ownerServant.barrack.AddServant(serv);
            } else
            {
                HomeBaseController.Instance.AddServant(serv);
            }
            
        }
        if (aiInfo.ownerBuff)
        {
            go.GetComponent<BuffComponent>()?.AddAllBuffFromComp(aiInfo.ownerBuff);
        }
        // Buildings leave through the build manager; anything else is despawned directly.
        if (aiInfo.owner.GetComponent<Building>())
        {
            BuildManager.Instance.RemoveBuild(aiInfo.owner.transform);
        }
        else
        {
            GameManager.Instance.Despawn(aiInfo.owner.transform);
        }
        if (go.GetComponent<Building>())
        {
            // A building prop is confirmed only after the original has been removed.
            BuildManager.Instance.ConfirmBuild(go, true);
        }
    }
}
