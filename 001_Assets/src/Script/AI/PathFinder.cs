/*
 * Keeps a path from this spawn point to the home base, recomputed whenever BuildManager's
 * buildVersion changes, and checks whether the path runs through a building. While blocked, each
 * finder counts once in the static blockedPathCount. OnPathCrossBd reports the building's position
 * when a path becomes blocked, and vPath holds the last path without an error.
 */
using Framework.Physics;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 出怪点到基地的路径（敌人重新寻路时沿用）。每次建筑变化后重新计算，
/// 路径要穿过建筑时记为被封堵，并通知封堵的位置。
/// </summary>
public class PathFinder : MonoBehaviour
{
    public static int blockedPathCount;
    public static UnityAction<Vector3> OnPathCrossBd;

    [HideInInspector] public Path vPath;

    private Seeker _seeker;
    private int _buildVersion = -1;
    private bool _blocked;

    private void OnDisable()
    {
        // Withdraws this finder from blockedPathCount so a disabled spawn point does not keep the
        // count up.
        SetBlocked(false);
        // A re-enabled finder then searches again at its next Update.
        _buildVersion = -1;
    }

    private void Update()
    {
        if (!BuildManager.Instance || !HomeBaseController.Instance || AstarPath.active == null)
            return;
        if (_buildVersion == BuildManager.Instance.buildVersion)
            return;
        // The version is stored before the asynchronous search starts, so a build change during
        // the search triggers another search on a later frame.
        _buildVersion = BuildManager.Instance.buildVersion;

        if (!_seeker && !TryGetComponent(out _seeker))
            _seeker = gameObject.AddComponent<Seeker>();
        _seeker.StartPath(ABPath.Construct(transform.position, HomeBaseController.Instance.transform.position, OnPathComplete));
    }

    private void OnPathComplete(Path path)
    {
        if (path.error)
            return;
        vPath = path;

        var blockMask = (int)LandManager.Instance.BlockMoveLayer;
        foreach (var point in path.vectorPath)
        {
            var col = EasyPhysics.OverlapPoint(point, blockMask);
            if (col && col.GetComponent<Building>())
            {
                // The event fires only on the change from open to blocked, not on every
                // recomputation that stays blocked.
                if (!_blocked)
                    OnPathCrossBd?.Invoke(col.transform.position);
                SetBlocked(true);
                return;
            }
        }
        SetBlocked(false);
    }

    private void SetBlocked(bool blocked)
    {
        // Ignoring repeated states keeps each finder's share of blockedPathCount at 0 or 1.
        if (_blocked == blocked)
            return;
        _blocked = blocked;
        blockedPathCount += blocked ? 1 : -1;
    }
}
