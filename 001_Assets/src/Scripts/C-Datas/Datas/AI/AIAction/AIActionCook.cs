/*
 * Plays a cooking animation on the owner and makes a partner servant from the home base play the
 * same animation. A "shoot" animation event then hands the partner the first action of its last
 * requirement entry.
 */
using System.Linq;
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionCook : AIActionPlayAnim
{
    protected AIController partner;
    public override void BeginAction()
    {
        // If several servants have the npc_aYan id, the last one listed becomes the partner.
        foreach (var serv in HomeBaseController.Instance.containServants)
        {
            if (serv.id == EPropId.npc_aYan)
            {
                partner = serv.GetComponent<AIController>();
            }
        }

        if (partner)
        {
            partner.SetCurrentAction(new AIActionPlayAnim { AnimationName = AnimationName });
        }
        

        base.BeginAction();
    }

    protected override void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == "shoot" && partner)
        {
            partner.SetCurrentAction(partner.ActionRequirementList.Last().actions.First());
        }
    }
}
