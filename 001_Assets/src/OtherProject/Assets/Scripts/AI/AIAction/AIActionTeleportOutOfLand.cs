/*
 * Teleports the owner to a free spot near the last key of posLandDict and marks that spot as
 * taken. It first scans connectableEmptyPos and keeps the spot with the smallest squared distance
 * to that key. If none is found, it scans occupiedPos entries that are not land keys. Both scans
 * skip positions within 10 units of the origin. The chosen spot is removed from
 * connectableEmptyPos and added to occupiedPos before the move.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIActionTeleportOutOfLand : AIAction
{
    public override void BeginAction()
    {
        // Compared against squared distances, so candidates farther than 999999 squared units are
        // never chosen.
        float minDst = 999999;
        Vector3 minPos = default(Vector3);

        foreach (Vector3 pos in LandManager.Instance.connectableEmptyPos)
        {
            if (pos.magnitude < 10F) continue;
            float sqrMag = Vector3.SqrMagnitude(LandManager.Instance.posLandDict.Last().Key - pos);
            if (sqrMag < minDst)
            {
                minDst = sqrMag;
                minPos = pos;
            }
        }

        // Because spots near the origin are skipped, a zero vector here can only mean the first
        // scan found nothing.
        if (minPos == default(Vector3))
        {
            foreach (Vector3 pos in LandManager.Instance.occupiedPos)
            {
                if (pos.magnitude < 10F) continue;
                if (LandManager.Instance.posLandDict.ContainsKey(pos))
                {
                    continue;
                }
                float sqrMag = Vector3.SqrMagnitude(LandManager.Instance.posLandDict.Last().Key - pos);
                if (sqrMag < minDst)
                {
                    minDst = sqrMag;
                    minPos = pos;
                }
            }
        }

        // If neither scan finds a spot, minPos stays at the origin and these steps still run with
        // it.
        if (LandManager.Instance.connectableEmptyPos.Contains(minPos))
        {
            LandManager.Instance.connectableEmptyPos.Remove(minPos);
        }

        if (!LandManager.Instance.occupiedPos.Contains(minPos))
        {
            LandManager.Instance.occupiedPos.Add(minPos);
        }

        aiInfo.owner.transform.position = minPos;
        base.BeginAction();
    }
}
