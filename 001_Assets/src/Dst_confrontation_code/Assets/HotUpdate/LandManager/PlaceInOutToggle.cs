/*
 * Switches a Building between a placed state and a land placement state, chosen by the cell tag
 * under a drag position. A chasm cell selects place out: Land layer, trigger collider, hidden
 * sprite, first child shown, direction DN. A barrier cell selects place in, reversing each of
 * those. The Building is fetched lazily by the switch methods.
 */
using UnityEngine;

public class PlaceInOutToggle : MonoBehaviour
{
    private Building buildComp;

    public void SwitchToPlaceIn()
    {
        if (!buildComp)
        {
            buildComp = GetComponent<Building>();
        }

        buildComp.dir = EDir.UP;
        // 切换回place in
        buildComp.gameObject.layer = (int)ELayerEnum.PlacedBuildingLayer;
        buildComp.GetComponent<Collider2D>().enabled = true;
        buildComp.GetComponent<Collider2D>().isTrigger = false;
        buildComp.GetComponent<SpriteRenderer>().enabled = true;
        buildComp.transform.GetChild(0).gameObject.SetActive(false);
    }

    public void OnConfirmBuild(Building building)
    {
        if (building == buildComp && buildComp.gameObject.layer == (int)ELayerEnum.PlacedBuildingLayer)
        {
            // buildComp is only fetched by the switch methods, so before one of them has run this
            // test fails and the layer is left as is.
            buildComp.gameObject.layer = 23;
        }
    }

    public void SwitchToPlaceOut()
    {
        if (!buildComp)
        {
            buildComp = GetComponent<Building>();
        }

        buildComp.gameObject.layer = (int)ELayer.Land;
        buildComp.GetComponent<Collider2D>().isTrigger = true;
        buildComp.GetComponent<SpriteRenderer>().enabled = false;
        // 显示土地候选框
        buildComp.transform.GetChild(0).gameObject.SetActive(true);
        buildComp.dir = EDir.DN;
    }

    public void SwitchInAndOut(Building building,Vector3 gridPos)
    {
        if (!buildComp)
        {
            buildComp = GetComponent<Building>();
        }

        // Chasm and barrier are different tags, so at most one of the two switches runs per call.
        if (building == buildComp && LandManager.Instance.GetCellTag(gridPos) ==(int)ECardTag.chasm)
        {
            SwitchToPlaceOut();
        }

        if (building == buildComp && LandManager.Instance.GetCellTag(gridPos) ==(int)ECardTag.barrier )
        {
            SwitchToPlaceIn();
        }
    }
}
