/*
 * Snaps the owner and its rigidbody to the closest available land position. For owners on layer 12
 * the search starts from the centre, and the pivot-to-centre offset is added back so the centre
 * lands on the spot.
 */
using UnityEngine;

public class AIActionTeleportToLand : AIAction
{
    public override void BeginAction()
    {
        Vector3 pos = LandManager.Instance.GetClosestAvailLandPos(aiInfo.owner.transform.position);
        Vector3 offset = Vector3.zero;
        if (aiInfo.owner.gameObject.layer == 12)
        {
            pos = LandManager.Instance.GetClosestAvailLandPos(aiInfo.owner.transform.GetCenter(), false, false);
            offset = aiInfo.owner.transform.position - aiInfo.owner.transform.GetCenter();
        }
        aiInfo.owner.transform.position = pos + offset;
        aiInfo.ownerRigid.position = pos + offset;
        base.BeginAction();
    }
}
