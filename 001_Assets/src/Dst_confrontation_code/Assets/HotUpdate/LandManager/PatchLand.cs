/*
 * Keeps wall tiles on LandManager's WallMap around a land building in step with BuildManager's
 * remove, confirm and drag events, each handler acting only on the Building this component sits
 * on. On confirm, or on a drag onto a chasm cell while on the Land layer, RefreshSurroundingTile
 * paints the wall tile into untagged cells of the 3x3 block around the building and may clear the
 * centre cell. It records what it changed in changedCellPosList and lastCellPos so
 * RecoverLastChangedTile can undo it on the next drag, confirm or removal. After each tile change
 * the tilemap collider is toggled, and graphs and cell tags are updated over the building bound
 * grown by one cell per side.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PatchLand:MonoBehaviour
{
    /// <summary>
    /// Filled on first use by the buildComp property; every handler compares the event's building
    /// against it.
    /// </summary>
    private Building _buildComp;
    /// <summary>
    /// 格挡贴片地砖距离建筑贴图轮廓近1格
    /// </summary>
    private TileBase _wallTile;
    /// <summary>
    /// Optional sibling component; each call goes through ?. so a building without it still gets
    /// its tiles patched.
    /// </summary>
    private PlaceInOutToggle inOutToogle;

    private Building buildComp
    {
        get
        {
            if (!_buildComp)
            {
                _buildComp = GetComponent<Building>();
            }

            return _buildComp;
        }
    }

    /// <summary>
    /// Scans WallMap.cellBounds and keeps the first non-null tile as the wall tile to paint. If the
    /// map holds no tile it stays null, is rescanned on each access, and RefreshSurroundingTile
    /// paints nothing.
    /// </summary>
    private TileBase wallTile
    {
        get
        {
            if (!_wallTile)
            {
                foreach (var pos in LandManager.Instance.WallMap.cellBounds.allPositionsWithin)
                {
                    _wallTile = LandManager.Instance.WallMap.GetTile(pos);
                    if (_wallTile)
                    {
                        break;
                    }
                }
            }
            return _wallTile;
        }
    }

    void Start()
    {
        if (!inOutToogle)
        {
            inOutToogle = GetComponent<PlaceInOutToggle>();
        }

        // BuildManager raises these for every building, which is why each handler filters on
        // buildComp; OnDestroy removes the same three handlers.
        BuildManager.Instance.OnRemoveBuild+= RemovePatchLand;
        BuildManager.Instance.OnConfirmBuild += RefreshLastTile;
        BuildManager.Instance.OnDragBuildingToNewGrid += RefreshLastAndCurrentTile;
    }

    void OnDestroy()
    {
        BuildManager.Instance.OnRemoveBuild -= RemovePatchLand;
        BuildManager.Instance.OnConfirmBuild -= RefreshLastTile;
        BuildManager.Instance.OnDragBuildingToNewGrid -= RefreshLastAndCurrentTile;
    }

    private void RemovePatchLand(Building bd,bool returnMat)
    {
        if (bd == buildComp)
        {
            RecoverLastChangedTile();
            Bounds bound2Update = buildComp.GetBound();
            // Growing extents by one adds two cells to each size axis. For example, a 1x1 bound
            // becomes 3x3, covering the ring of cells this component may have painted.
            bound2Update.extents+=Vector3.one;
            LandManager.Instance.UpdateGraphs(bound2Update, false);
            LandManager.Instance.UpdateTGSCellTag(bound2Update.center, (int)bound2Update.size.x, (int)bound2Update.size.y);
        }
    }

    private void RefreshLastTile(Building bdComp)
    {
        if (bdComp == buildComp)
        {
            // Runs before RefreshSurroundingTile, so the layer test there sees whatever layer the
            // toggle has just set.
            inOutToogle?.OnConfirmBuild(bdComp);
            
            RefreshSurroundingTile(false);
        }
    }

    /// <summary>
    /// The toggle runs first: on a chasm cell it puts the building on the Land layer, which the
    /// layer test below then requires. The previous patch is undone before any repaint.
    /// </summary>
    public void RefreshLastAndCurrentTile(Building bdComp,Vector3 gridPos)
    {
        if (bdComp == buildComp)
        {
            inOutToogle?.SwitchInAndOut(bdComp, gridPos);

            RecoverLastChangedTile();
        }

        // Repaints in construct-only mode, so RefreshSurroundingTile does not undo again and
        // leaves cell tags untouched.
        if (bdComp == buildComp && gameObject.layer == (int)ELayer.Land && LandManager.Instance.GetCellTag(gridPos) == (int)ECardTag.chasm)
        {
            RefreshSurroundingTile(true);
        }
    }

    /// <summary>
    /// Cells this component filled with the wall tile and must clear again on recovery.
    /// </summary>
    private List<Vector3Int> changedCellPosList = new List<Vector3Int>();
    /// <summary>
    /// Centre cell whose wall tile was removed. The value (999,999) marks that no patch is
    /// outstanding.
    /// </summary>
    private Vector3Int lastCellPos = new Vector3Int(999,999);
    /// <summary>
    /// Puts the wall back on the cleared centre cell. It then removes each recorded wall tile
    /// unless one of its eight neighbours, other than the restored centre, has a tag other than -1
    /// or chasm. For example, a painted cell next to another building's tagged cell keeps its wall.
    /// </summary>
    void RecoverLastChangedTile()
    {
        if (lastCellPos == new Vector3Int(999,999))
        {
            return;
        }

        Bounds bound2Update = buildComp.GetBound();
        // The bound keeps the building's size plus one per side but is centred on the restored
        // cell, with 0.5 added to reach the cell middle.
        bound2Update.center = lastCellPos + Vector3.one * 0.5f;
        bound2Update.extents += Vector3.one;

        LandManager.Instance.WallMap.SetTile(lastCellPos, wallTile);
        LandManager.Instance.WallMap.RefreshTile(lastCellPos);

        foreach (var cellPos in changedCellPosList)
        {
            bool hasOtherBuilding = false;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Vector3 checkPos = cellPos + new Vector3(i - 1, j - 1, 0);
                    int tag = LandManager.Instance.GetCellTag(checkPos);
                    // The cell itself (i=1, j=1) and the centre being restored are not counted as
                    // other buildings.
                    if (tag != -1
                        && tag != (int)ECardTag.chasm
                        && (i != 1 || j != 1)
                        && checkPos != lastCellPos)
                    {
                        hasOtherBuilding = true;
                        break;
                    }
                }

                if (hasOtherBuilding)
                {
                    break;
                }
            }

            if (!hasOtherBuilding)
            {
                LandManager.Instance.WallMap.SetTile(cellPos, null);
                LandManager.Instance.WallMap.RefreshTile(cellPos);
            }
        }

        //tilemap collider会有bug导致部分地面tile被挡住视野
        LandManager.Instance.WallMap.GetComponent<TilemapCollider2D>().enabled = false;
        LandManager.Instance.WallMap.GetComponent<TilemapCollider2D>().enabled = true;

        LandManager.Instance.UpdateGraphs(bound2Update,true);
        LandManager.Instance.UpdateTGSCellTag(bound2Update.center, (int)bound2Update.size.x, (int)bound2Update.size.y);

        // Resetting the sentinel makes a second call return early instead of re-walling the old
        // centre.
        changedCellPosList.Clear();
        lastCellPos = new Vector3Int(999, 999);
    }

    /// <summary>
    /// Undoes any earlier patch unless constructing only, since the drag handler has already done
    /// so. It snaps the building centre to a grid cell and visits the 3x3 block around it.
    /// </summary>
    public void RefreshSurroundingTile(bool bConstructOnly)
    {
        if (!bConstructOnly)
        {
            RecoverLastChangedTile();
        }

        // The snapped world centre converted to the WallMap cell used as the block's middle.
        Vector3Int buildingCenter = LandManager.Instance.WallMap.WorldToCell(LandManager.Instance.SnapToGridPos(transform.GetCenter()));

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                Vector3Int currentCellPos =
                    LandManager.Instance.WallMap.WorldToCell(new Vector3(i - 1, j - 1) + buildingCenter);
                int tag = LandManager.Instance.GetCellTag(currentCellPos);
                // Only untagged cells not already holding the wall tile are painted and recorded,
                // so recovery never clears walls this component did not place.
                if (tag == -1 && wallTile&& LandManager.Instance.WallMap.GetTile(currentCellPos) != wallTile)
                {
                    LandManager.Instance.WallMap.SetTile(currentCellPos, wallTile);
                    changedCellPosList.AddNew(currentCellPos);
                }
                else
                if (i == 1 && j == 1 && gameObject.layer == (int)ELayer.Land)
                {
                    // On confirm the centre is always cleared. During a drag it is cleared only
                    // when it is a chasm cell.
                    if (!bConstructOnly || tag == (int)ECardTag.chasm)
                    {
                        LandManager.Instance.WallMap.SetTile(currentCellPos, null);
                        lastCellPos = currentCellPos;
                    }
                }
                LandManager.Instance.WallMap.RefreshTile(currentCellPos);
            }
        }

        //tilemap collider会有bug导致部分地面tile被挡住视野
        LandManager.Instance.WallMap.GetComponent<TilemapCollider2D>().enabled = false;
        LandManager.Instance.WallMap.GetComponent<TilemapCollider2D>().enabled = true;

        Bounds bound2Update = buildComp.GetBound();
        bound2Update.extents += Vector3.one;

        // Cell tags are refreshed here only on confirm; during a drag only the graphs are updated.
        LandManager.Instance.UpdateGraphs(bound2Update, bConstructOnly);

        if (!bConstructOnly)
        {
            LandManager.Instance.UpdateTGSCellTag(bound2Update.center, (int)bound2Update.size.x, (int)bound2Update.size.y);
        }
    }
}
