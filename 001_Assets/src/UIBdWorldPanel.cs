/*
 * Shows world-space indicators for a building and for props related to it. It reuses the panel's
 * children as indicator slots, spawning more when needed and hiding the leftovers.
 */
using UnityEngine;
using DG.Tweening;

public class UIBdWorldPanel : UIPanel
{
    [HideInInspector] public Building inBd;

    public override void RefreshPanel(params object[] objs)
    {
        base.RefreshPanel(objs);

        // With no arguments the current indicators stay as they are. A non-building argument hides
        // all of them.
        if (objs.Length == 0) return;
        inBd = objs[0] as Building;
        if (!inBd)
        {
            if(this && gameObject && transform)
                transform.DeactivateAllChild();
            return;
        }
        int num = 0;
        // num counts slots in use. AddIndicator increases it, and the loop at the end hides every
        // slot from num upward.
        AddIndicator(inBd, ref num, true);
        if (inBd.id == EPropId.pi_rallyFlag)
        {
            foreach (var teammate in HomeBaseController.Instance.containServants)
            {
                AddIndicator(teammate, ref num, true);
            }
        }

        // 以下逻辑用于暗夜舰载机营地对指定范围的营地进行显示
        if ((BuildManager.Instance.newBuilding &&
             BuildManager.Instance.newBuilding.GetComponent<CraftBarrack>()) ||
            (BuildManager.Instance.removeBuilding &&
             BuildManager.Instance.removeBuilding.GetComponent<CraftBarrack>()))
        {
            foreach (var building in BuildManager.Instance.PlacedBuildingsList)
            {
                if(building == inBd) continue;
                AddIndicator(building, ref num, PropManager.IsSameKind(building.id, EPropId.pi_assemblyHawk_i));
            }
        }

        for (int i = num; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(false);
    }

    /// <summary>
    /// count is the next slot index. When it is past the last child, the first child is spawned as
    /// a template for a new slot.
    /// </summary>
    public void AddIndicator(Prop prop, ref int count, bool showRange = false)
    {
        if (count > transform.childCount - 1)
            GameManager.Instance.Spawn(transform.GetChild(0).gameObject, transform);
        transform.GetChild(count).GetComponent<UIBdIndicator>().Setup(prop, showRange);
        transform.GetChild(count).gameObject.SetActive(true);
        count += 1;
    }
}
