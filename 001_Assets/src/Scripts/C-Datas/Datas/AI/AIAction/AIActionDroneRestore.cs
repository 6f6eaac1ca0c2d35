/*
 * After the base restore, the drone's collider and shadow are matched to its transform flag:
 * transformed means collider on and shadow hidden. Rotation is cleared.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionDroneRestore : AIActionDieRestore
{
    public override void Restore()
    {
        base.Restore();
        aiInfo.ownerCollider.enabled = aiInfo.owner.bTransformer;
        aiInfo.ownerShadow.gameObject.SetActive(!aiInfo.owner.bTransformer);
        aiInfo.owner.transform.rotation = Quaternion.identity;
    }
}
