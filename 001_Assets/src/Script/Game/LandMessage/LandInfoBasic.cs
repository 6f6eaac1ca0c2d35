/*
 * Sits on a land prefab and keeps the tile data derived from its child objects "land", "wall",
 * "blueDots" and "blackDots". The setup methods fill the hidden lists: SetupLandPos records solid
 * cells and edge cells, SetupDotPos records dot positions, and SetLandToCenter shifts both
 * tilemaps so the land is centred on the root. AvailEmptyDir and AvailConnectPosOnDir read
 * AvailConnectPosList, so they return nothing useful until SetupLandPos has run. At runtime the
 * wall tilemap is hidden, the land renderer is attached to the stage's lighting or shadow system,
 * and rotating lands sway each physics step.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Tilemaps;
using Game;
using Framework;

public class LandInfoBasic : SerializedMonoBehaviour
{
    public float rotateScale;
    [BoxGroup("旋转", true, true, 0), LabelText("旋转频率")]
    public Vector3 rotateSpd = new Vector3(0, 0, 1);
    [BoxGroup("旋转", true, true, 0), LabelText("坐标效应")]
    public Vector3 posEffector = new Vector3(0.5f, 0.5f, 0);

    [HideInInspector]
    public List<Vector3> LandPos = new List<Vector3>();
    [HideInInspector]
    public List<Vector2> AvailConnectPosList = new List<Vector2>();//一个横向纵向的List

    [BoxGroup("点阵", true, true, 0)]
    [HideInInspector]
    public List<Vector2> BlueDotPosList = new List<Vector2>();//一个横向纵向的List
    [BoxGroup("点阵", true, true, 0)]
    [HideInInspector]
    public List<Vector2> BlackDotPosList = new List<Vector2>();//一个横向纵向的List

    public Dictionary<int, float> LvPssbilityDict = new Dictionary<int, float>();

    public bool bRotate => rotateScale > 0;
    public List<EDir> AvailEmptyDir
    {
        get
        {
            var dirList = new List<EDir>();
            if (AvailConnectPosList != null && AvailConnectPosList.Count > 0)
            {
                foreach (var connPos in AvailConnectPosList)
                {
                    if (connPos.y >= 2)
                    {
                        dirList.AddNew(EDir.UP);
                    }
                    else if (connPos.y <= -2)
                    {
                        dirList.AddNew(EDir.DN);
                    }
                    if (connPos.x >= 2)
                    {
                        dirList.AddNew(EDir.RT);
                    }
                    else if (connPos.x <= -2)
                    {
                        dirList.AddNew(EDir.LF);
                    }
                }
            }
            return dirList;
        }
    }

    private Renderer rndr;
    private void Awake()
    {
        transform.Find("wall").GetComponent<Tilemap>().gameObject.SetActive(false);
    }
    void Start()
    {
        rndr = transform.Find("land").GetComponent<Renderer>();
        // Swamp lands get a 2D light and skip the sea shadow registration; lands on other stages
        // get neither.
        if (GameManager.Instance.SceneManager_TD.currentMission.Stage == EStage.swamp)
        {
            ShowLightMesh.SpawnLight2D(rndr.transform);
            return;
        }
        if (GameManager.Instance.SceneManager_TD.currentMission.Stage == EStage.sea)
        {
            DrawShadow.instance.AddTilemapRenderer(rndr);
        }
    }
    private void FixedUpdate()
    {
        if (bRotate)
        {
            // Sways the land by up to rotateScale degrees. Only rotateSpd.z sets the speed, and
            // the world-position phase term keeps neighbouring lands swaying out of step.
            transform.rotation = Quaternion.Euler(0, 0, rotateScale * Mathf.Sin(Time.fixedTime * rotateSpd.z + (transform.position.x * posEffector.x + transform.position.y * posEffector.y)));
            if (rndr.material.HasProperty("_FoamHight"))
            {
                // A property block sets the foam height, 0.5 ± 0.1 at twice the sway frequency, on
                // this renderer only.
                var mpb = new MaterialPropertyBlock();
                mpb.SetFloat(Shader.PropertyToID("_FoamHight"),
                    0.5f + 0.1f * Mathf.Sin(Time.fixedTime * rotateSpd.z*2 + (transform.position.x * posEffector.x + transform.position.y * posEffector.y)));
                rndr.SetPropertyBlock(mpb);
            }
        }
    }
    public void SetupDotPos()
    {
        BlueDotPosList.Clear();
        BlackDotPosList.Clear();
        Transform blueDotParent = transform.Find("blueDots");
        for (int i = 0; i < blueDotParent.childCount; i++)
        {
            Transform child = blueDotParent.GetChild(i);
            // Local child positions are stored as Vector2, so their z is dropped.
            BlueDotPosList.Add(child.localPosition);
        }
        Transform blackDotParent = transform.Find("blackDots");
        for (int i = 0; i < blackDotParent.childCount; i++)
        {
            Transform child = blackDotParent.GetChild(i);
            BlackDotPosList.Add(child.localPosition);
        }
    }


    public void SetupLandPos()
    {
        LandPos.Clear();
        AvailConnectPosList.Clear();
        var mTileMap = transform.Find("land").GetComponent<Tilemap>();
        foreach (Vector3Int pos in mTileMap.cellBounds.allPositionsWithin)
        {
            // Any cell whose collider type is not None counts as land. For example, cell (3,1) is
            // stored as (3,0.5,0) and, being at least 2 from the origin on x, also becomes the
            // connect position (3,1).
            if (mTileMap.GetColliderType(pos) != Tile.ColliderType.None)
            {
                LandPos.Add(pos + Vector3.down * 0.5f);
                if (pos.x >= 2 || pos.x <= -2 || pos.y >= 2 || pos.y <= -2)
                {
                    AvailConnectPosList.AddNew(new Vector2(pos.x, pos.y));
                }
            }
        }
    }


    public void SetLandToCenter() //整体归中
    {
        var mTileMap = transform.Find("land").GetComponent<Tilemap>();
        var mWallTileMap = transform.Find("wall").GetComponent<Tilemap>();
        // The land tilemap's local offset plus half a cell becomes the shift applied to every
        // tile, after the root is placed at (0.5,0.5) and both tilemaps at (-0.5,-0.5).
        Vector3 centrePos = mTileMap.transform.localPosition + new Vector3(0.5f, 0.5f, 0);
        transform.position = Vector2.one * 0.5f;
        mTileMap.transform.localPosition = mWallTileMap.transform.localPosition = -Vector2.one * 0.5f;
        for (int x = 50; x > -50; x--)
        {
            for (int y = 50; y > -50; y--)
            {
                // Cells are visited from the far end in the direction of the shift, so a moved
                // tile lands in a cell that has already been handled and is not moved twice. For
                // an offset of (2.5,0.5), cell (1,1) moves to (3,1). Only cells from -49 to 50 on
                // each axis are visited.
                Vector3Int pos = new Vector3Int(centrePos.x < 0 ? 1 - x : x, centrePos.y < 0 ? 1 - y : y, 0);
                Vector3Int targetPos = new Vector3Int((int)(pos.x + centrePos.x), (int)(pos.y + centrePos.y), 0);
                if (mTileMap.HasTile(pos) && pos != targetPos)
                {
                    mTileMap.SetTile(targetPos, mTileMap.GetTile(pos));
                    mTileMap.SetTile(pos, null);
                }
                if (mWallTileMap.HasTile(pos) && pos != targetPos)
                {
                    mWallTileMap.SetTile(targetPos, mWallTileMap.GetTile(pos));
                    mWallTileMap.SetTile(pos, null);
                }
            }
        }
        mTileMap.CompressBounds();
        mTileMap.RefreshAllTiles();
        // The collider is turned off and on so its shape is rebuilt from the moved tiles.
        mTileMap.GetComponent<TilemapCollider2D>().enabled = false;
        mTileMap.GetComponent<TilemapCollider2D>().enabled = true;
        mWallTileMap.CompressBounds();
        mWallTileMap.RefreshAllTiles();
        mWallTileMap.GetComponent<TilemapCollider2D>().enabled = false;
        mWallTileMap.GetComponent<TilemapCollider2D>().enabled = true;
    }

    public List<Vector3> AvailConnectPosOnDir(EDir dir)
    {
        // Only UP, RT, DN and LF select cells; any other direction returns an empty list. The
        // cells are returned as Vector3 with z at 0.
        var dirList = new List<Vector3>();
        foreach (Vector2 coord in AvailConnectPosList)
        {
            if (dir == EDir.UP && coord.y >= 2)
            {
                dirList.AddNew(coord);
            }
            else if (dir == EDir.RT && coord.x >= 2)
            {
                dirList.AddNew(coord);
            }
            else if (dir == EDir.DN && coord.y <= -2)
            {
                dirList.AddNew(coord);
            }
            else if (dir == EDir.LF && coord.x <= -2)
            {
                dirList.AddNew(coord);
            }
        }
        return dirList;
    }
}
