/*
 * Keeps a list of free mine slots inside the tower's AI attack range. When a building is finished
 * or removed within that range, the one-unit grid covering the range is rescanned. Each cell that
 * is land or holds an assembly item, and has no servant on it, becomes a slot. Adding or removing
 * a servant takes or returns its position, and a finished non-assembly building kills any servant
 * whose raised position lies inside its bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MineTower : Master
{
    protected AIController ai;
    public List<Vector3> availMinePos = new();

    void OnEnable()
    {
        if(!ai)
        {
            ai = GetComponent<AIController>();
        }
        
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        BuildManager.Instance.OnRemoveBuild += OnRemoveBuild;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        availMinePos.Clear();

        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        BuildManager.Instance.OnRemoveBuild -= OnRemoveBuild;
    }

    public override void AddSSv(SServant ssv)
    {
        base.AddSSv(ssv);
        availMinePos.TryRemove(ssv.transform.position);
    }

    public override void RemoveSSv(SServant ssv)
    {
        availMinePos.AddNew(ssv.transform.position);
        base.RemoveSSv(ssv);
    }

    protected void OnEndBuild(Building buildComp)
    {
        if (!buildComp)
        {
            return;
        }

        if (!ai.InsideAtkRange(buildComp.GetBound().center, buildComp.GetBound().size))
        {
            return;
        }
        
        UpdateAvailMinePos();

        foreach (var item in sservants)
        {
            if(PropManager.IsAssemblyItem(buildComp.id))
            {
                continue;
            }

            if (buildComp.GetBound().Contains(item.transform.position + Vector3.up * 0.5f))
            {
                item.GetComponent<HPComponent>().InstantKill(false);
            }
        }
    }

    protected void OnRemoveBuild(Building buildComp, bool bReturnMat)
    {
        if (!buildComp)
        {
            return;
        }

        if (!ai.InsideAtkRange(buildComp.GetBound().center, buildComp.GetBound().size))
        {
            return;
        }

        UpdateAvailMinePos();
    }

    void UpdateAvailMinePos()
    {
        availMinePos.Clear();

        // The grid is the attack range plus the offset on each axis, with cells centred on the
        // tower, e.g. a range of 3 gives offsets -1, 0 and 1.
        Vector2 range = (Vector2)ai.AtkRange + Vector2.one * ai.AtkRangeOffset;
        for (int i = 0; i < range.x; i++)
        {
            for (int j = 0; j < range.y; j++)
            {
                var pos = transform.position + new Vector3(i - range.x * 0.5f + 0.5f, j - range.y * 0.5f + 0.5f);


                // Cells are probed half a unit above the slot on layer 22, the same raised point
                // used to test servants against building bounds.
                var prop = Framework.Physics.EasyPhysics.OverlapPoint(pos + Vector3.up * 0.5f, 1 << 22)?.GetComponent<Prop>();
                if (LandManager.Instance.GetCellTag(pos + Vector3.up * 0.5f) == (int)ELayer.Land || (prop && PropManager.IsAssemblyItem(prop.id)))
                {
                    // A servant within about 0.32 units (squared distance 0.1) counts as occupying
                    // the cell.
                    if (sservants.Find(m => Vector2.SqrMagnitude( m.transform.position - pos) <= 0.1f ) == null)
                    {
                        availMinePos.Add(pos);
                    }
                }
            }
        }
    }
}
