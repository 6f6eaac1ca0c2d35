/*
 * On start, sets the owner's Interactable canInteract flag to val, then runs the base start.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionSetCanInteract : AIAction
{
    public bool val;
    public override void BeginAction()
    {
        aiInfo.owner.GetComponent<Interactable>().canInteract = val;
        base.BeginAction();
    }
}
