/*
 * When started, shows or hides the owner's LandBuffDetector child, found even while inactive,
 * according to deactivate, and then runs the base start.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionActivateBuffDetector : AIAction
{
    public bool deactivate;
    public override void BeginAction()
    {
        aiInfo.owner.GetComponentInChildren<LandBuffDetector>(true)?.gameObject.SetActive(!deactivate);

        base.BeginAction();
    }
}
