/*
 * Links tesla towers to each other with damaging beams once a tower is placed, and shows preview
 * lines while one is dragged. A finished build scans the tower's search bound for other towers and
 * spawns a beam object between each pair of fire points. Each beam is stored in both towers'
 * dictionaries so either side can tear it down. Dragging a tower redraws hint lines to every
 * placed tower whose attack range reaches this tower's bound, or whose bound this tower's range
 * reaches. OnEnable requires the first action of the first AI requirement to be an
 * AIActionShowAtkProp, because the beam prefab and its parameters come from there.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using Framework.Physics;
using Framework.Tool;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class TeslaTower : MonoBehaviour
{
    protected GameObject atkProp;
    protected FAtkParam atkParam;
    [HideInInspector]
    public Transform firePoint;
    protected AIController ai;
    protected Building thisBuilding;
    /// <summary>
    /// Maps each connected tower to the shared beam object, and mirrors the partner's entry for the
    /// same link.
    /// </summary>
    public Dictionary<TeslaTower, Transform> cnntTeslaDict = new Dictionary<TeslaTower, Transform>();
    List<Transform> connectingHintList = new List<Transform>();
    [SerializeField]
    private GameObject connectingHint;
    private void OnEnable()
    {
        firePoint = transform.FindDeepChild("firePoint");
        ai = GetComponent<AIController>();
        thisBuilding = GetComponent<Building>();
        atkProp = (ai.ActionRequirementList.First().actions[0] as AIActionShowAtkProp).AtkProp;
        atkParam = (ai.ActionRequirementList.First().actions[0] as AIActionShowAtkProp).AtkPrm;
        
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        BuildManager.Instance.OnDragBuildingToNewGrid += OnDragBuilding;
    }

    private void OnDisable()
    {
        RemoveTeslaLine();
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        BuildManager.Instance.OnDragBuildingToNewGrid -= OnDragBuilding;
    }

    void OnEndBuild(Building buildComp)
    {
        ClearConnectingHint();
        if (buildComp && buildComp == thisBuilding)
        {
            // Only colliders on the building's original layer are found, so this captures other
            // placed buildings of that layer.
            var cols = EasyPhysics.OverlapBoxAll(ai.GetSearchBound().center, ai.GetSearchBound().size, 0, 1 << thisBuilding.GetOrgBdLayer());
            foreach (var col in cols)
            {
                if (col)
                {
                    var teslaTower = col.GetComponent<TeslaTower>();
                    // Skips this tower's own collider and any tower already linked, so a pair
                    // never gets two beams.
                    if (col != GetComponent<Collider2D>() && teslaTower && !cnntTeslaDict.ContainsKey(teslaTower))
                    {
                        var dis = teslaTower.firePoint.position - firePoint.position;
                        // The beam is centred between the fire points. For fire points at (0,0)
                        // and (4,3), the centre is (2,1.5) and child 2 is stretched to an x-scale
                        // of 5.
                        var center = (firePoint.position + teslaTower.firePoint.position) * 0.5f;
                        var go = GameManager.Instance.Spawn(atkProp, center);
                        // Children 0 and 1 mark the two ends; child 2 is the damaging segment,
                        // rotated to face along the line and scaled to its length.
                        go.GetChild(0).transform.position = firePoint.position;
                        go.GetChild(1).transform.position = teslaTower.firePoint.position;
                        go.GetChild(2).GetComponent<AttackProp>()?.SetupAllProp(transform, atkParam);
                        go.GetChild(2).transform.LookRight2D(dis.normalized);
                        go.GetChild(2).localScale = new Vector3(dis.magnitude, 1, 1);
                        // Registered on both sides so that disabling either tower despawns the
                        // beam and clears the partner's entry.
                        cnntTeslaDict.Add(teslaTower, go);
                        teslaTower.cnntTeslaDict.Add(this, go);
                    }
                }
            }
            EasyPhysics.Release(cols);
        }
    }

    void RemoveTeslaLine()
    {
        foreach (var item in cnntTeslaDict)
        {
            if (item.Value)
            {
                GameManager.Instance.Despawn(item.Value, 0);
            }
            // Only the partner's dictionary is changed inside the loop; this tower's own
            // dictionary is cleared after the loop.
            item.Key.cnntTeslaDict.Remove(this);
        }
        cnntTeslaDict.Clear();
    }

    void OnDragBuilding(Building buildComp, Vector3 pos)
    {
        if (buildComp != thisBuilding)
            return;
        ClearConnectingHint();
        HashSet<TeslaTower> set = new HashSet<TeslaTower>();
        foreach (var tower in BuildManager.Instance.PlacedBuildingsList)
        {
            var teslaTower = tower.GetComponent<TeslaTower>();
            if (teslaTower != null)
            {
                // Scales each bound to 90% so that towers only barely touching the range are not
                // counted; the HashSet keeps one hint per tower.
                if (!set.Contains(teslaTower) && (ai.InsideAtkRange(teslaTower.thisBuilding.GetBound().center, teslaTower.thisBuilding.GetBound().size*0.9f) ||
                    teslaTower.ai.InsideAtkRange(thisBuilding.GetBound().center, thisBuilding.GetBound().size*0.9f)))
                    set.Add(teslaTower);
            }
        }

        foreach (var ele in set)
        {
            AddConnectingHint(thisBuilding.GetBound().center, ele.thisBuilding.GetBound().center);
        }
    }

    void AddConnectingHint(Vector3 pos1, Vector3 pos2)
    {
        var temp = GameManager.Instance.Spawn(connectingHint, pos1);
        // The up axis is perpendicular to the line, which makes local x point from pos1 toward
        // pos2. For pos1 one unit right of pos2, the up axis is -y and local x becomes -x.
        temp.transform.rotation = Quaternion.LookRotation(Vector3.forward,
            Vector3.Cross(pos1 - pos2, Vector3.forward));
        // Stretches local x to the distance, so the hint spans from pos1 to pos2.
        temp.localScale = new Vector3(Vector3.Distance(pos1, pos2), temp.localScale.y, temp.localScale.z);
        connectingHintList.Add(temp);
    }

    void ClearConnectingHint()
    {
        // Called on each drag step and at the end of the build, so at most one set of preview
        // lines is visible.
        foreach (var temp in connectingHintList)
        {
            GameManager.Instance.Despawn(temp, 0);
        }
        connectingHintList.Clear();
    }
}
