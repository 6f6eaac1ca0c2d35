/*
 * A lazily created singleton whose transform is moved to a building's bound center, or to the
 * middle of one of its sides.
 */
using UnityEngine;

/// <summary>
/// 放置建筑时控制面板的锚点：建筑中心，或建筑朝某方向的一侧
/// </summary>
public class BuildingPlaceHelper : MonoBehaviour
{
    private static BuildingPlaceHelper _instance;

    public static BuildingPlaceHelper instance
    {
        get
        {
            if (!_instance)
                _instance = new GameObject(nameof(BuildingPlaceHelper)).AddComponent<BuildingPlaceHelper>();
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    public static void SetBuildingCenter(Building building, EDir dir)
    {
        instance.transform.position = building.GetBound().center;
    }

    public static void SetBuilding(Building building, EDir dir)
    {
        var bound = building.GetBound();
        // Only the four cardinal directions give an offset; any other value yields zero, which
        // leaves the anchor at the center.
        var side = dir is EDir.UP or EDir.DN or EDir.LF or EDir.RT ? dir.GetVector2() : Vector2.zero;
        // Scaling the extents by the side vector reaches the edge midpoint. For example, extents
        // (2,1,0) and side (0,1) give an offset of (0,1).
        instance.transform.position = bound.center + Vector3.Scale(bound.extents, side);
    }
}
