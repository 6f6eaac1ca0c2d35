/*
 * Plays an animation while the owner is parented to playPoint with zeroed local position and
 * rotation and unit scale, and its position is re-pinned every tick. On exit the owner moves to
 * endPos and returns to its previous parent. The shadow can be hidden while the animation plays.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AiActionPlayAnimAtPos : AIActionPlayAnim
{
    public Transform playPoint;
    public Vector3 endPos;

    public bool bHideShadow;
    protected Transform tempParent;
    public override void BeginAction()
    {
        // Saved before re-parenting so that ExitAction can restore it.
        tempParent = aiInfo.owner.transform.parent;

        if(bHideShadow)
        {
            aiInfo.ownerShadow.gameObject.SetActive(false);
        }
        aiInfo.owner.transform.SetParent(playPoint);
        aiInfo.owner.transform.localPosition = Vector3.zero;
        aiInfo.owner.transform.localRotation = Quaternion.identity;
        aiInfo.owner.transform.localScale = Vector3.one;

        base.BeginAction();
    }
    public override void TickAction(float tick)
    {
        aiInfo.owner.transform.localPosition = Vector3.zero;

        base.TickAction(tick);
    }

    public override void ExitAction()
    {
        if(bHideShadow)
        {
            aiInfo.ownerShadow.gameObject.SetActive(true);
        }
        aiInfo.owner.transform.position = endPos;
        // Re-parenting is skipped while the owner is inactive in the hierarchy, which leaves it
        // under playPoint.
        if (aiInfo.owner.gameObject.activeInHierarchy)
        {
            aiInfo.owner.transform.SetParent(tempParent);
        }
        tempParent = null;
        base.ExitAction();
    }
}
