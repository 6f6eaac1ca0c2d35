/*
 * Extends the die action so that a destroyed building is replaced at the same position by a newly
 * spawned prop. The new prop takes over the card, the skill and every buff of the dying building
 * before it is established.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionBuildingDieRcv : AIActionDie
{
    public EPropId propId;

    public override void BeginAction()
    {
        base.BeginAction();
        // Set only after base.BeginAction, so the base die logic runs before the flag is raised.
        repairableBd = true;
        SpawnNewBuilding();
    }

    public void SpawnNewBuilding()
    {
        var go = GameManager.Instance.Spawn(PropManager.GetPropGO(propId), aiInfo.owner.transform.position);
        var bd = go.GetComponent<Building>();
        if (bd == null)
        {
            Debug.LogError("spawned bd has no building component");
            return;
        }
        bd.inCard = aiInfo.owner.GetComponent<Building>().inCard;
        var bfComp = go.GetComponent<BuffComponent>();

        if (aiInfo != null && aiInfo.ownerBuff)
        {
            foreach (var b in aiInfo.ownerBuff.InBuff)
            {
                bfComp.AddBuff(b);
            }
        }

        bd.inSkill = aiInfo.owner.GetComponent<Building>()?.inSkill;
        // Establish runs last, after the card, skill and buffs have been copied onto the new
        // building.
        bd.Establish();
    }
}
