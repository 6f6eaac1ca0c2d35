/*
 * Keeps the island map of a level: it spawns land and bridge prefabs and tags each
 * TerrainGridSystem cell with a layer index that says what covers it. SetupGraphsTGS or its
 * coroutine sizes the cell grid and the A* graphs and resets every tag to -1. SetupLandCellTag and
 * UpdateTGSCellTag then write tags as lands and buildings appear, and UpdateGraphs turns those
 * tags into node penalties. The walk, placement and nearest-spot queries all read the tags back
 * through GetCellTag. During building, the grid highlight colors cells by the same tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Common.Framework;
using DG.Tweening;
using Framework.Physics;
using Framework.Resource;
using MEC;
using Pathfinding;
using Sirenix.OdinInspector;
using TGS;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;

/// <summary>
/// Scene-wide manager that the rest of the game reaches through the static Instance; land spawning,
/// cell tags, pathfinding penalties and grid highlighting all go through it.
/// </summary>
public class LandManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Set in Awake; a later instance destroys the earlier one's GameObject and replaces it.
    /// </summary>
    public static LandManager Instance;


    /// <summary>
    /// Spawned lands keyed by their position; GetLandByPos, GetClosestLand and GenLandPos iterate
    /// it in dictionary order.
    /// </summary>
    public Dictionary<Vector3, FLandInfo> posLandDict = new();
    public HashSet<Vector3> connectableEmptyPos = new();
    public HashSet<Vector3> emptyPosForPirate = new();
    public HashSet<Vector3> occupiedPos = new();
    public Dictionary<Vector3, FBridgeInfo> posBridgeDict = new();
    /// <summary>
    /// Lands queued for the batched intro; SpawnAllCachedLand empties it, and GenLandPos leaves out
    /// any land still in it.
    /// </summary>
    public List<FLandInfo> landInfoWaitForSpawn = new();
    /// <summary>
    /// Bridges queued for SpawnAllCachedBridge, which spawns and removes them from the end of the
    /// list.
    /// </summary>
    public List<FBridgeInfo> bridgeInfoWaitForSpawn = new();
    /// <summary>
    /// Raised at the end of ScanAsterGraphForCamp and SetupGraphsTgsCoroutine; the synchronous
    /// SetupGraphsTGS does not set it.
    /// </summary>
    public bool initCompleted ;
    protected Grid _myGrid;
    protected Tilemap _wallMap;
    protected TerrainGridSystem _tgs;
    protected Transform _bound;
    protected Transform _bg;
    protected Transform _foamRoot;
    private static GameObject _foamPrefab;

    /// <summary>
    /// UpdateGridBound scales this by LandDist per axis, e.g. (2,1) with LandDist (12,10) adds 24 x
    /// 10 units to the bound size.
    /// </summary>
    [Tooltip("For extent camera bound, value will times land's size")]
    public Vector2 edgeBufferLandNum;

    /// <summary>
    /// Part of the physics mask UpdateTGSCellTag probes to decide which layer a cell takes.
    /// </summary>
    public LayerMask BlockMoveLayer;
    public LayerMask PlacedBuildLayer;

    /// <summary>
    /// OnSpawnLand fires at the end of SetupLand, OnSpawnBridge one fixed step after SpawnBridge,
    /// OnUpdateCellTag with the area just retagged, and the grid pair after ShowGrid and HideGrid.
    /// </summary>
    public UnityAction<FLandInfo> OnSpawnLand;
    public UnityAction<Transform> OnSpawnBridge;
    public UnityAction<Bounds> OnUpdateCellTag;
    public UnityAction OnShowGird;
    public UnityAction OnHideGird;

    public static bool spawnedInitLand;
#region pos

    public Grid MyGrid
    {
        get
        {
            // Unity's object truthiness makes a missing or destroyed reference look up the
            // component again on the next access; the other cached accessors below work the same
            // way.
            if (!_myGrid)
            {
                _myGrid = GetComponent<Grid>();
            }

            return _myGrid;
        }
    }

    public Tilemap WallMap
    {
        get
        {
            if (!_wallMap)
            {
                // The shared wall tilemap that SetupLandCellTag copies each land's wall tiles
                // into, so every land's walls end up on this one map.
                _wallMap = transform.Find("Wall").GetComponent<Tilemap>();
            }

            return _wallMap;
        }
    }

    public TerrainGridSystem TGS
    {
        get
        {
            if (!_tgs)
            {
                // Taken from the TerrainGridSystem singleton rather than from a child of this
                // object.
                _tgs = TerrainGridSystem.instance;
            }

            return _tgs;
        }
    }

    public Transform Bound
    {
        get
        {
            if (!_bound)
            {
                _bound = transform.Find("Bound");
            }

            return _bound;
        }
        set => _bound = value;
    }

    public Transform BG
    {
        get
        {
            if (!_bg)
            {
                _bg = transform.Find("BG");
            }

            return _bg;
        }
        set => _bg = value;
    }

    public Transform foamRoot
    {
        get
        {
            if (!_foamRoot)
            {
                // Reuses an existing child named FoamRoot and creates one under this transform
                // only when none exists, so foam instances always have a parent.
                _foamRoot = transform.Find("FoamRoot");
                if (!_foamRoot)
                {
                    var root = new GameObject("FoamRoot");
                    root.transform.SetParent(transform);
                    _foamRoot = root.transform;
                }
            }

            return _foamRoot;
        }
    }
    public static GameObject foamPrefab
    {
        get
        {
            // Loaded synchronously once and kept in a static field; if the load returns nothing,
            // the next access tries again.
            if (!_foamPrefab)
            {
                if (!string.IsNullOrEmpty(_foamPrefabPath))
                {
                    _foamPrefab = AssetsLoader.LoadAssetSync<GameObject>(_foamPrefabPath,EPackageName.DefaultPackage.ToString());
                }
            }
            return _foamPrefab;
        }
    }
    private static string _foamPrefabPath = "Assets/Prefabs/Res/Lands/sea/foam.prefab";
    // 地块中央的位置
    public Vector3 CenterLandPos => !GameManager.Instance.SceneManager_TD
        ? Vector3.zero
        : GameManager.Instance.SceneManager_TD.CenterLandPos;

    /// <summary>
    /// Read from the CMP scene manager when one exists, otherwise from the TD scene manager.
    /// </summary>
    public Vector3 LandSize => !GameManager.Instance.SceneManager_CMP
        ? GameManager.Instance.SceneManager_TD.LandSize
        : GameManager.Instance.SceneManager_CMP.LandSize;

    public Vector3 BridgeSize => !GameManager.Instance.SceneManager_TD
        ? Vector3.zero
        : GameManager.Instance.SceneManager_TD.BridgeSize;

    /// <summary>
    /// One land plus one bridge, e.g. LandSize (10,8) and BridgeSize (2,2) give (12,10); the bounds
    /// and scan spans below are built from it.
    /// </summary>
    public Vector3 LandDist => LandSize + BridgeSize;

    /// <summary>
    /// GenLandPos pads the centers list with zero vectors up to this count before handing it to the
    /// material.
    /// </summary>
    public const int kCenterSize = 20;
    /// <summary>
    /// Shader property IDs are resolved once so GenLandPos does not hash the names on every call.
    /// </summary>
    private static readonly int Centers = Shader.PropertyToID("_DecalCenters");
    private static readonly int DecalAspect = Shader.PropertyToID("_DecalAspect");
    public List<Vector4> centers = new(kCenterSize);
#endregion

    private void Awake()
    {
        // The newer instance wins: the old one's whole GameObject is destroyed before this one
        // takes its place.
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;
    }

    /// <summary>
    /// 下一帧，获取Object基本都已经Awake，切场景加速用 
    /// </summary>
    public void NextFrameRunScanAsterGraphForCamp()
    {
        // Runs on unscaled time, and the scan starts only if a CMP scene manager exists by then;
        // the coroutine runs on the real-time segment, so a paused timescale does not stall it.
        UpdateEx.NextFrameRun(() =>
        {
            if (GameManager.Instance && GameManager.Instance.SceneManager_CMP)
            {
                Timing.RunCoroutine(ScanAsterGraphForCamp(), Segment.RealtimeUpdate);
            }
        }, UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled, UpdateEx.InstanceType.Default);
    }

    /// <summary>
    /// Fits the background, the cell grid and every graph to one bound, with one cell per world
    /// unit, then scans and marks every cell as unclaimed. For example, a bound of size (30,20)
    /// gives 20 rows and 30 columns. It blocks for the whole scan, unlike SetupGraphsTGSAsync.
    /// </summary>
    public void SetupGraphsTGS(Bounds bound,bool hasBuffer = false)
    {
        Bound.localPosition = BG.localPosition= bound.center;
        // The buffer pads the visual bound by 18 units in x and 12 in y; the cell grid and graphs
        // below still use the unpadded size.
        Bound.localScale = hasBuffer ? bound.size + new Vector3(18f, 12f): bound.size ;
        BG.localScale = Bound.localScale;
        TGS.Init();
        TGS.TerritoryDestroyAll();

        // Casting to int truncates, so a size of 30.9 gives 30 columns.
        TGS.rowCount = (int)bound.size.y;
        TGS.columnCount = (int)bound.size.x;
        TGS.gridScale = bound.size;
        TGS.gridCenter = bound.center;
        TGS.Redraw();

        // 每次都直接SetDimensions似乎有内存溢出的风险
        foreach (NavGraph graph in AstarPath.active.graphs)
        {
            (graph as GridGraph)!.center = bound.center;
            (graph as GridGraph).SetDimensions((int)bound.size.x, (int)bound.size.y, 1f);
        }
        // The scan comes before the penalty loop because scanning rebuilds the nodes the loop
        // writes to.
        AstarPath.active.Scan();

        // 生成TGS的时候把cell的tag初始化
        foreach (Cell cell in TGS.cells)
        {
            // A tag of -1 means no land claims the cell; IsOnLand, IsAvailWalkPos and
            // UpdateTGSCellTag all treat it as off-map.
            cell.tag = -1;
            foreach (NavGraph graph in AstarPath.active.graphs)
            {
                // A penalty of 10,000,000 on every node keeps paths off cells until UpdateGraphs
                // lowers penalties for cells that lands claim.
                graph.GetNearest(TGS.CellGetPosition(cell, true)).node.Penalty = 10000000u;
            }
        }
    }

    public void SetupGraphsTGSAsync(Bounds bound, bool hasBuffer = false,Action callback = null)
    {
        // The coroutine spreads the same work over several frames, invokes callback after the tags
        // are reset, and raises initCompleted last.
        Timing.RunCoroutine(SetupGraphsTgsCoroutine(bound,hasBuffer,callback), Segment.RealtimeUpdate);
    }

    /// <summary>
    /// Used for the camp scene: it resets the cell grid without resizing it and scans the graphs as
    /// they are. If a scan is already running, no new one starts and initCompleted is raised at
    /// once.
    /// </summary>
    public IEnumerator<float> ScanAsterGraphForCamp()
    {
        yield return Timing.WaitForSeconds(0.2f);
         TGS.Init();
        TGS.TerritoryDestroyAll();
        // 等待AstarPath就绪
        yield return Timing.WaitUntilTrue(()=> AstarPath.active != null);
        if (!AstarPath.active.isScanning)
        {
            foreach (Progress unused in AstarPath.active.ScanAsync())
            {
                // In MEC, yielding negative infinity waits one frame, so each progress step of the
                // async scan gets its own frame.
                yield return float.NegativeInfinity;
            }
        }
        initCompleted = true;
    }
    
    /// <summary>
    /// Same steps as SetupGraphsTGS, spread over frames: a 0.2 s wait, the layout, a 0.1 s wait, a
    /// redraw, one frame per graph resize, an async scan, then the tags and penalties.
    /// </summary>
    private IEnumerator<float> SetupGraphsTgsCoroutine(Bounds bound,bool hasBuffer = false,Action callback = null)
    {
        yield return Timing.WaitForSeconds(0.2f);
        Bound.localPosition = BG.localPosition = bound.center;
        Bound.localScale = hasBuffer ? bound.size + new Vector3(18f, 12f) : bound.size;
        BG.localScale = Bound.localScale;
         TGS.Init();
        TGS.TerritoryDestroyAll();
        yield return Timing.WaitForSeconds(0.1f);

        TGS.rowCount = (int)bound.size.y;
        TGS.columnCount = (int)bound.size.x;
        TGS.gridScale = bound.size;
        TGS.gridCenter = bound.center;
        TGS.Redraw();
        yield return float.NegativeInfinity;

        // 每次都直接SetDimensions似乎有内存溢出的风险
        foreach (NavGraph graph in AstarPath.active.graphs)
        {
            (graph as GridGraph)!.center = bound.center;
            (graph as GridGraph).SetDimensions((int)bound.size.x, (int)bound.size.y, 1f);
            // Resizing one graph per frame keeps a level with many graphs from spiking a single
            // frame.
            yield return float.NegativeInfinity;
        }

        foreach (Progress unused in AstarPath.active.ScanAsync())
        {
            yield return float.NegativeInfinity;
        }

        yield return float.NegativeInfinity;
        // 生成TGS的时候把cell的tag初始化
        foreach (Cell cell in TGS.cells)
        {
            cell.tag = -1;
            foreach (NavGraph graph in AstarPath.active.graphs)
            {
                graph.GetNearest(TGS.CellGetPosition(cell, true)).node.Penalty = 10000000u;
            }
        }

        // The callback runs before initCompleted is set, so code that polls the flag sees it only
        // after the callback has returned.
        callback?.Invoke();
        initCompleted = true;
    }

    public void UpdateGridBound(Bounds bound)
    {
        // Moves only the visual bound and background; the cell grid and graphs keep the size
        // SetupGraphsTGS gave them.
        Bound.localPosition = BG.localPosition =  bound.center ;
        Bound.localScale = bound.size + Vector3.Scale(edgeBufferLandNum, LandDist);
        BG.localScale = Bound.localScale;
    }

    /// <summary>
    /// Gathers extra green cells from placed buildings, torch spots or the building's own spots. It
    /// then colors every cell: green if its tag is in showLayer or the cell is in that list, red if
    /// its tag is claimed by anything other than Default or Ground, or is listed in
    /// extraInvalidLayer. Cells matching neither rule keep no highlight.
    /// </summary>
    public void ShowGrid(LayerMask showLayer,  Building bd = null, LayerMask extraInvalidLayer = default,
        bool bdOnly = false)
    {
        List<Cell> availCells = new List<Cell>();
        foreach (var build in BuildManager.Instance.PlacedBuildingsList)
        {
            if (bdOnly)
            {
                // With bdOnly set, placed buildings add nothing and only the building's own
                // placement spots become green.
                break;
            }

            var bdTrans = build.transform;

            // A building's cell turns green when no building is being placed and its layer is in
            // showLayer, or when the building being placed could stand at its position. A
            // Land-layer building on an all-Land spot also qualifies when nothing is being placed.
            if ((!bd && showLayer.Contains(bdTrans.gameObject.layer)) ||
                (bd && BuildManager.Instance.IsAvailBuildPos(bd, bdTrans.position))||
                (!bd && bdTrans.gameObject.layer == (int) ELayer.Land && IsAvailLandPos(bdTrans.transform.position)))
            {
                // The half-unit lift matches the offset IsAvailLandPos adds, so the lookup lands
                // in the cell the building stands on rather than on a border.
                availCells.Add(TGS.CellGetAtPosition(bdTrans.position + Vector3.up * 0.5f));
                BuildManager.Instance.SetBdColor(ref bdTrans, Color.white);
            }
        }

        // 火把自有的网格高亮方式
        if (bd && PropManager.IsTorch(bd.id) && GameManager.Instance.SceneManager_TD is SceneManagerTorchRelay relay)
        {
            foreach (var availTorchPos in relay.AvailTorchPos.Keys)
            {
                if (GetCellTag(availTorchPos) == (int) ELayer.Land && relay.AvailTorchPos[availTorchPos] > 0)
                {
                    availCells.Add(TGS.CellGetAtPosition(availTorchPos));
                }
            }
        }

        if (bdOnly)
        {
            foreach (var pos in BuildManager.GetBdPlacePos(bd))
            {
                availCells.Add(TGS.CellGetAtPosition(pos + Vector3.up * 0.5f));
            }
        }

        foreach (var cell in TGS.cells)
        {
            // Cell tags are layer indices, so masks built as 1 << layer can be tested against
            // them; green is checked first, so an available cell is never painted red.
            if (showLayer.Contains(cell.tag) || availCells.Contains(cell))
            {
                TGS.CellSetColor(cell.index, new Color(0.2f, 0.55f, 0.2f, 0.6f));
            }
            else if ((cell.tag != -1 && cell.tag != (int) ELayer.Default  && cell.tag != (int) ELayer.Ground)||
                extraInvalidLayer.Contains(cell.tag))
            {
                TGS.CellSetColor(cell.index, new Color(0.55f, 0.2f, 0.2f, 0.6f));
            }
        }

        TGS.showCells = true;

        var cellTrans = TGS.transform.Find("Cells");
        var surfaceTrans = TGS.transform.Find("Surfaces");
        var cellGrid = cellTrans.GetComponent<SortingGroup>();
        if (!cellGrid)
        {
            cellGrid = cellTrans.gameObject.AddComponent<SortingGroup>();
        }

        var surfaceGrid = surfaceTrans?.GetComponent<SortingGroup>();
        if (!surfaceGrid)
        {
            surfaceGrid = surfaceTrans?.gameObject.AddComponent<SortingGroup>();
        }

        // Both sorting groups are added on first use and reused on later calls.
        if (cellGrid)
        {
            // 建造时网格显示应在背景、路面之上
            cellGrid.sortingOrder = -2;
        }

        if (surfaceGrid)
        {
            surfaceGrid.sortingLayerName = "UI";  
            surfaceGrid.sortingOrder = 1;
        }
        OnShowGird?.Invoke();
    }

    public void ShowGridByBuilding(Building buildComp )
    {
        // Torches pass an empty mask, so only torch spots and buildings that the torch may stand
        // on turn green.
        if (PropManager.IsTorch(buildComp.id))
        {
            Instance.ShowGrid(default,  buildComp);
        }
        else if (buildComp.id is EPropId.pi_roadBlock_s or EPropId.pi_bomb)
        {
            // Road blocks and bombs may go on Land or Ground, so both tags show green.
            Instance.ShowGrid((1 << (int) ELayer.Land) + (1 << (int) ELayer.Ground), buildComp);
        }
        else if (PropManager.IsPlaceOutItem(buildComp.id))
        {
            Instance.ShowGrid((1 << (int) ELayer.Ground)  ,  buildComp);
        }
        else
        {
            // Ordinary buildings show Land as green and Ground as red through extraInvalidLayer,
            // since cells tagged Ground would otherwise get no color.
            Instance.ShowGrid((1 << (int) ELayer.Land)   , buildComp,
                (1 << (int) ELayer.Ground));
        }
    }


    /// <summary>
    /// The default of -1 sets every bit, so every placed building goes back to white; Land-layer
    /// buildings are reset whatever mask is passed.
    /// </summary>
    public void HideGrid(int mask = -1)
    {
        var mask2 = (LayerMask) mask;
        foreach (var build in BuildManager.Instance.PlacedBuildingsList)
        {
            if (mask2.Contains(build.gameObject.layer) ||
                build.gameObject.layer == (int) ELayer.Land)
            {
                var bdTransform = build.transform;
                BuildManager.Instance.SetBdColor(ref bdTransform, Color.white);
            }
        }

        foreach (var cell in TGS.cells)
        {
            // Clearing every cell removes both the green and red highlights that ShowGrid painted.
            TGS.CellClear(cell.index);
        }

        TGS.showCells = false;
        OnHideGird?.Invoke();
    }

    /// 预先Spawn好Bridege的TGS格子，防止切场景卡顿
    public void SpawnAllCachedBridge()
    {
        // Walking backwards lets RemoveAt drop each entry without shifting the ones not yet
        // visited.
        for (var i = bridgeInfoWaitForSpawn.Count - 1; i >= 0; i--)
        {
            SpawnBridge(bridgeInfoWaitForSpawn[i]);
            bridgeInfoWaitForSpawn.RemoveAt(i);
        }
    }

    /// 预先Spawn好Land的TGS格子，防止切场景卡顿，存储在LMan的List中，开局一次性生成，配合镜头动画
    public void SpawnAllCachedLand(UnityAction callback = null)
    {
        // An empty queue returns without invoking callback.
        if (landInfoWaitForSpawn.Count == 0)
        {
            return;
        }

        // Completing earlier tweens tagged with this object first keeps a pending land animation
        // from overlapping the new batch.
        DOTween.Kill(gameObject, true);
        var seq = DOTween.Sequence();

        foreach (var landInfo in landInfoWaitForSpawn)
        {
            var tempLandPrefab = landInfo.landPrefab.gameObject;
            // Each land starts one unit below its center and rises into place.
            var newLandPos = landInfo.CenterPos + Vector3.down;
            var tempLand = GameManager.Instance.Spawn(tempLandPrefab, newLandPos, transform);
            tempLand.name = landInfo.id.ToString() ;
            // The tweens run on scaled time and carry this object as their id, so the Kill call
            // above can finish them.
            tempLand.DOPunchScale(Vector2.one * 0.1f, 0.2f, 1)
                .SetUpdate(false).SetId(gameObject).SetEase(Ease.OutBack);
            // Joining every rise into one sequence makes all queued lands finish together after
            // 0.25 s, and the setup work waits for that moment.
            seq.Join(tempLand.DOMoveY(landInfo?.CenterPos.y ?? 0f, 0.25f).SetUpdate(false).SetId(gameObject));
           
            //待生成的大陆，清理与大陆有碰撞体在对应范围内的场景物
            RemoveLandDecoration(landInfo.CenterPos,LandSize);
        }

        seq.OnComplete(() =>
        {
            // Setup runs from the last queued land to the first, and each entry is removed only
            // after its own SetupLand call has finished.
            for (var i = landInfoWaitForSpawn.Count - 1; i >= 0; i--)
            {
                var landInfo = landInfoWaitForSpawn[i];
                SetupLand(landInfo.transform, landInfo);
                landInfoWaitForSpawn.RemoveAt(i);
            }

            callback?.Invoke();

        });
    }

    public static void RemoveLandDecoration(Vector2 point,Vector2 size)
    {
        // The box uses the given point as its center; only colliders tagged as scene decoration
        // are despawned, at once, and anything else in the area stays.
        Collider2D[] colliders = EasyPhysics.OverlapBoxAll(point, size, 0f);
        foreach (var col in colliders)
        {
            if (!col)
            {
                continue;
            }

            if (col.CompareTag("SceneDeco") || col.CompareTag("SceneSolidDeco"))
            {
                GameManager.Instance.Despawn(col.transform, 0f);
            }
        }
        
        // The collider array is handed back through EasyPhysics.Release after the loop, and empty
        // slots are skipped inside it.
        EasyPhysics.Release(colliders);
    }

    /// <summary>
    /// Single-land version of SpawnAllCachedLand: the land rises in 0.2 s and SetupLand runs when
    /// that tween completes, using the spawned transform.
    /// </summary>
    public virtual void SpawnLand(FLandInfo newLandInfo)
    {
        DOTween.Kill(gameObject, true);
        var tempLandPrefab = newLandInfo.landPrefab.gameObject;
        var newLandPos = newLandInfo.CenterPos + Vector3.down;
        var tempLand = GameManager.Instance.Spawn(tempLandPrefab, newLandPos, transform);
        tempLand.name = newLandInfo.id.ToString();
        tempLand.DOPunchScale(Vector2.one * 0.1f, 0.2f, 1)
            .SetUpdate(false).SetId(gameObject).SetEase(Ease.OutBack);
        tempLand.DOMoveY(newLandInfo?.CenterPos.y ?? 0f, 0.2f).SetUpdate(false).SetId(gameObject).OnComplete(() =>
        {
            SetupLand(tempLand, newLandInfo);
        });
    }

    /// 将大陆上的后续设置功能独立成一个函数，方便的提前的异步处理
    private void SetupLand(Transform tempLand, FLandInfo newLandInfo)
    {
        var tempWall = tempLand.Find("wall").GetComponent<Tilemap>();
        // 重新设置大陆的入口
        var tempLandMap = tempLand.Find("land").GetComponent<Tilemap>();
        // The land's own wall tilemap serves only as data; its tiles are copied into the shared
        // WallMap, so it stays hidden.
        tempWall.gameObject.SetActive(false);
        SetupLandCellTag(tempLandMap, tempWall, newLandInfo.CenterPos);
        tempWall.gameObject.SetActive(false);
        //设置大陆的建筑（通过大陆上标记物指定某个位置）
        foreach (var (pos, id) in newLandInfo.PosLandMarkDict)
        {
            // Infinity scenes never turn markers into enemy spawners.
            bool bCheckPVP = GameManager.Instance.SceneManager_TD is not SceneManagerInfinity;
            // A marker without a prop id on a land that has a spawn wave becomes an enemy spawner,
            // registered under that wave number; TryAdd creates the wave's list the first time.
            if (newLandInfo.spawnWave > 0 && id is EPropId.none
                                          && bCheckPVP)
            {
                var tempSpawner =
                    GameManager.Instance.Spawn(GameManager.Instance.SceneManager_TD.EnemySpawner, tempLand);
                tempSpawner.localPosition = pos;
                EnemySpawner.WaveSpawnerDict.TryAdd(newLandInfo.spawnWave, new List<EnemySpawner>());
                EnemySpawner.WaveSpawnerDict[newLandInfo.spawnWave].Add(tempSpawner.GetComponent<EnemySpawner>());
            }
            else if (id != EPropId.none)
            {
                // A marker with a prop id spawns that prop at the marker's local position and
                // establishes it on this land.
                var tempProp = GameManager.Instance.Spawn(PropManager.GetPropGO(id), tempLand);
                if (tempProp)
                {
                    tempProp.localPosition = pos;
                    tempProp.GetComponent<Building>()?.Establish(newLandInfo);
                }
            }
        }

        // The snapshot also includes the props just spawned from markers, so they are established
        // too.
        var bdArray = tempLand.GetComponentsInChildren<Building>().ToArray();

        foreach (var landProp in bdArray)
        {
            // 由于补丁大陆会影响它周围的格子的可通行属性，所以先刷新完补丁大陆再生成建筑
            if (landProp.TryGetComponent(out PatchLand patchLand))
            {
                // A patch land facing down is switched to its place-out form before it is snapped.
                var isPlaceOut = landProp.dir == EDir.DN;
                if (landProp.TryGetComponent(out PlaceInOutToggle placeComp )&& isPlaceOut)
                {
                    placeComp.SwitchToPlaceOut();
                }

                // The pivot is set only for this call so MoveNewBdToGrid snaps the patch land
                // where it already stands, then reset to default.
                PlayerController.Instance.placingTargetPosPivot = landProp.transform.position;
                PlayerController.Instance.MoveNewBdToGrid(landProp.transform.GetComponent<Building>());
                PlayerController.Instance.placingTargetPosPivot = default;
                patchLand.RefreshSurroundingTile(true);
            }

            landProp.Establish(newLandInfo);
        }

        // Only sea lands, found by their prefab path, spawn foam: one hidden instance per child of
        // the "wave" node, copying that child's position and scale.
        if (newLandInfo.landPrefabPath.IndexOf("Lands/sea") >= 0)
        {
            var foamPosRoot = tempLand.Find("wave");
            if (foamPosRoot)
            {
                for (int i = 0; i < foamPosRoot.childCount; i++)
                {
                    var child = foamPosRoot.GetChild(i);
                    var foam = GameManager.Instance.Spawn(foamPrefab, foamRoot);
                    foam.position = child.position;
                    foam.localScale = child.localScale; 
                    foam.gameObject.SetActive(false);
                    FoamManager.instance.AddFoam(foam.gameObject);
                }
            }
        }
        //地块生成后通过RefreshAllTiles()令大陆边界显示正常
        WallMap.RefreshAllTiles();
        // Turning the collider off and on makes it rebuild its shape from the wall tiles just
        // changed.
        WallMap.GetComponent<TilemapCollider2D>().enabled = false;
        WallMap.GetComponent<TilemapCollider2D>().enabled = true;
        // The bound spans one land plus a bridge on each side, widened by one unit per edge; e.g.
        // LandDist (12,10) with BridgeSize (2,2) gives (14,12), then (16,14).
        var bound = new Bounds(newLandInfo.CenterPos, LandDist + BridgeSize);
        bound.extents += new Vector3(1f, 1f);
        // Syncs transforms so the point probes in UpdateTGSCellTag see the colliders of objects
        // spawned this frame.
        Physics2D.SyncTransforms();

        UpdateTGSCellTag(newLandInfo.CenterPos, (int) bound.size.x, (int) bound.size.y,
            new Vector3());
        // 生成大陆上的资源
        SpawnLandProp(newLandInfo);
        tempLand.GetComponent<LandObstacles>().RandomizeImg();
        // Runs after the tags and props are final, because the penalty pass reads cell tags.
        UpdateGraphs(bound);
        // 生成的时候有抖动表现
        GameManager.Instance?.CameraShaker?.ShakeCamera(0.2f);

        // Restarting remove mode or the placement grid redraws the highlight so it covers the new
        // land.
        if (BuildManager.Instance.bRemovingBd)
        {
            BuildManager.Instance.EndRemove();
            BuildManager.Instance.BeginRemove();
        }
        else if (BuildManager.Instance.newBuilding)
        {
            HideGrid();
            ShowGridByBuilding(BuildManager.Instance.newBuilding.GetComponent<Building>());
        }

        OnSpawnLand?.Invoke(newLandInfo);
        GenLandPos();
    }
    /// <summary>
    /// 用于设置海面渲染image的mask图，参数通过材质面板调试得出
    /// </summary>
    public void GenLandPos()
    {
        // Converts each placed land into the background's normalized coordinates for the sea
        // material. For example, BG at the origin with scale (40,30) and a land at (10,0) gives x
        // = (10+20-0)/40 = 0.75 and y = (0+15)/30 = 0.5.
        centers.Clear();
        var landSize = BG.localScale;
        foreach (var (landPos, info) in posLandDict)
        {
            if (!landInfoWaitForSpawn.Contains(info))
            {
                float centerx = (landPos.x + landSize.x * 0.5f - BG.position.x) / (landSize.x);
                float centery = (landPos.y + landSize.y * 0.5f - BG.position.y) / (landSize.y);
                // Real entries carry 1 in z, while the padding below is all zeros, which sets them
                // apart in the array.
                centers.Add(new Vector4(centerx, centery, 1.0f, 0.0f));
            }
        }

        for (var i = centers.Count; i < kCenterSize; i++)
        {
            centers.Add(Vector4.zero);
        }
        Material backMat = BG.GetComponent<SpriteRenderer>().material;
        backMat.SetVectorArray(Centers, centers);
        // The aspect is height over width, e.g. 30/40 = 0.75 for a 40 x 30 background.
        backMat.SetVector(DecalAspect, new Vector2(landSize.y / landSize.x, 1f));
    }
    
    /// <summary>
    /// 更新A*寻路的Grid
    /// 误区：A*的Graph和TCS的Grid有数据绑定！也就是TCS的单元格状态也会影响Graph的中的Node可通过属性
    /// </summary>
    /// <param name="bound"></param>
    /// <param name="bOnlyConstrcutGraph"></param>
    public void UpdateGraphs(Bounds bound,bool bOnlyConstrcutGraph = false)
    {
          // The update object takes the bound before the adjustment below; only the penalty pass
          // uses the widened bound.
          var update = new GraphUpdateObject(bound)
        {
            resetPenaltyOnPhysics = false
        };
        // An integer center moves half a unit, and an even size grows by 3 while an odd size grows
        // by 2, so the size ends odd. For example, a size of 16 and center 0 become 19 and 0.5.
        // Samples at i - size/2 + 0.5 + center then fall on half-unit cell centers.
        bound.center = bound.center + new Vector3( bound.center.x % 1f == 0 ? 0.5f: 0f, bound.center.y % 1f == 0 ? 0.5f: 0f);
        bound.size = bound.size + new Vector3( bound.size.x % 2f == 0 ? 3 : 2, bound.size.y % 2f == 0 ? 3 : 2);
        //背景电池图需要ShowGrid，如果合并经过UpdateGraphs会导致其范围不准确
        if (bOnlyConstrcutGraph)
        {
            // With bOnlyConstrcutGraph set, only graphs 3 and 5 are touched; otherwise mask 63
            // covers the first six graphs.
            update.nnConstraint.graphMask = GraphMask.FromGraphIndex(3) | GraphMask.FromGraphIndex(5);
        }
        else
        {
            update.nnConstraint.graphMask = 63;
        }

        AstarPath.active?.UpdateGraphs(update);
        //在Graph构建完成之后设置与TCS的关系防止出现绑定失效的问题
        AstarPath.active?.AddWorkItem(()=>
        {
            // Each sample counts as valid when a land exists and the cell is tagged neither Ground
            // nor -1. Valid nodes get a penalty of |dx| * |dy| from the nearest land center, times
            // 10,000. For example, a node at (3.5,2.5) with the land at the origin gets 8.75 *
            // 10,000 = 87,500. Nodes on the land's center lines get zero, so paths follow them.
            // Invalid nodes get 10,000,000.
            for (int i = 0; i < bound.size.x ; i++)
            {
                for (int j = 0; j < bound.size.y; j++)
                {
                    Vector3 newPos = new Vector3(i - bound.size.x * 0.5f + 0.5f,
                        j - bound.size.y * 0.5f + 0.5f) + bound.center;
                    FLandInfo closestLand = GetClosestLand(newPos);
                    bool isValidPos = false;
                    Cell cell = TGS.CellGetAtPosition(newPos, true);
                    if (closestLand != null && cell != null && cell.tag != (int) ELayer.Ground && cell.tag != -1)
                    {
                        isValidPos = true;
                    }

                    foreach (var graph in AstarPath.active?.graphs)
                    {
                        // In the restricted mode, only graphs 3 and 5 are given penalties,
                        // matching the update mask above.
                        if (!(!bOnlyConstrcutGraph || graph.graphIndex == 3 || graph.graphIndex == 5))
                        {
                            continue;
                        }

                        // nearestNode找空的可能为null
                        var targetNode = graph.GetNearest(newPos).node;
                        if (targetNode != null)
                        {
                            float weight = 1000f;
                            if (isValidPos)
                            {
                                // Node positions are integer thousandths of a world unit, hence
                                // the division by 1000.
                                weight = Mathf.Abs(targetNode.position.x / 1000f - closestLand.CenterPos.x) *
                                         Mathf.Abs(targetNode.position.y / 1000f - closestLand.CenterPos.y);
                            }

                            targetNode.Penalty = (uint)((weight ) * 10000);
                        }
                    }
                }
            }
        });
    }
    
    /// <summary>
    /// Undoes SetupLandCellTag over the wall tilemap's whole bounds: it removes the copied wall
    /// tiles and marks the cells unclaimed, whichever land had claimed them.
    /// </summary>
    public void ClearLandCellTag( Tilemap wallTilemap,Vector3 LandCenter)
    {
        foreach (var pos in wallTilemap.cellBounds.allPositionsWithin)
        {
            // Adding the tilemap cell position to LandCenter relies on one tile per world unit.
            var wallTilePos = WallMap.WorldToCell(LandCenter + pos);
            WallMap.SetTile(wallTilePos, null);
            var cell = TGS.CellGetAtPosition(wallTilePos + CenterLandPos, true);
            if (cell != null)
            {
                cell.tag = -1;
            }
            WallMap.RefreshTile(wallTilePos);
        }
    }

    /// 设置本大陆Cell的索引属性
    public void SetupLandCellTag(Tilemap landTilemap, Tilemap wallTilemap, Vector3 LandCenter)
    {
        foreach ( var pos in wallTilemap.cellBounds.allPositionsWithin)
        {
            var wallTilePos = WallMap.WorldToCell(LandCenter + pos);
            var cell = TGS.CellGetAtPosition(wallTilePos + CenterLandPos, true);
            if (cell != null)
            {
                if (landTilemap.HasTile(pos) &&
                    landTilemap.GetColliderType(pos) != Tile.ColliderType.None)
                {
                    // 占据index
                    WallMap.SetTile(wallTilePos, null);
                    // 如果格子index有被其他大陆占据就不重新设置
                    if (cell.tag == -1 || cell.tag == (int) ELayer.Ground)
                    {
                        cell.tag = landTilemap.gameObject.layer;
                    }
                }
                else if (wallTilemap.HasTile(pos) &&
                         landTilemap.GetColliderType(pos) == Tile.ColliderType.None)
                {
                    // 设置使用墙壁作为tile
                    if (cell.tag == -1 || cell.tag == (int) ELayer.Ground)
                    {
                        WallMap.SetTile(wallTilePos, wallTilemap.GetTile(pos));
                        cell.tag = wallTilemap.gameObject.layer;
                    }
                }

                // Each tile is refreshed so the rule tiles around it redraw.
                WallMap.RefreshTile(wallTilePos);
            }
        }
    }

    // 更新建筑所占据的Cell的属性
    public void UpdateTGSCellTag(Building buildComp)
    {
        Physics2D.SyncTransforms();
        // The offset makes the footprint grow right and up from the pivot. For a 2x2 building it
        // is (0.5,1), so samples sit at x+0 and x+1 and at y+0.5 and y+1.5, the same cells
        // IsAvailLandPos checks.
        UpdateTGSCellTag(buildComp.transform.position, buildComp.GetWidthHeight().x, buildComp.GetWidthHeight().y,
            new Vector3(
                buildComp.GetWidthHeight().x * 0.5f - 0.5f,
                buildComp.GetWidthHeight().y * 0.5f));
    }

    // 更新以一定坐标为锚点的一片区域的Cell（岛屿）类型
    public void UpdateTGSCellTag(Vector3 transPos, int width, int height, Vector3 offset = default)
    {
        if (TGS.cells == null)
        {
            return;
        }

        for (var i = 0; i < width; i++)
        {
            for (var j = 0; j < height; j++)
            {
                // Samples are snapped to cell centers so each cell is probed once at its middle.
                Vector3 newPos = SnapToGridPos(transPos + new Vector3(
                    i - (width - 1) * 0.5f + offset.x,
                    j - (height - 1) * 0.5f + offset.y));

                var cell = TGS.CellGetAtPosition(newPos, true);
                if (cell == null || cell.tag == -1)
                {
                    continue;
                }

                int mask = (int) BlockMoveLayer | ELayer.Door.AsMask() | ELayer.PlayerInteract.AsMask()
                           | ELayer.Snow.AsMask() | ELayer.Item.AsMask() | ELayer.Bridge.AsMask();
                // The central land spans LandDist around the origin with half a unit of slack on
                // the upper edges; e.g. LandDist (12,10) gives x in [-6,6.5] and y in [-5,5.5].
                var isInsideLand = newPos.x >= -LandDist.x * 0.5f && newPos.x <= LandDist.x * 0.5f + 0.5f &&
                                   newPos.y >= -LandDist.y * 0.5f && newPos.y <= LandDist.y * 0.5f + 0.5f;
                var colider = EasyPhysics.OverlapPoint(newPos, mask);
                if (colider)
                {
                    // 在Target Map中得到tag
                    if (!isInsideLand || colider.name == "HomeBase")
                    {
                        cell.tag = colider.gameObject.layer;
                    }
                }
                else if (isInsideLand && !(GameManager.Instance.SceneManager_TD &&
                                           GameManager.Instance.SceneManager_TD is SceneManagerTest))
                {
                    cell.tag = (int) ELayer.PlayerInteract;
                }
                else
                {
                    cell.tag = (int) ELayer.Land;
                }
            }
        }

        // The bounds are centered on transPos and ignore the offset.
        OnUpdateCellTag?.Invoke(new Bounds(transPos,new Vector2(width,height)));
    }

    /// 生成海大陆的横向桥梁用的
    public void SpawnBridge(FBridgeInfo bridgeInfo)
    {
        var tempBridge = GameManager.Instance.Spawn(bridgeInfo.bridgePrefab.gameObject, bridgeInfo.PivotPos, transform);
        tempBridge.name =bridgeInfo.id.ToString();

        var tempWall = tempBridge.Find("wall").GetComponent<Tilemap>();
        var tempLand = tempBridge.Find("land").GetComponent<Tilemap>();
        SetupLandCellTag(tempLand, tempWall, bridgeInfo.PivotPos);
        tempWall.gameObject.SetActive(false);

        WallMap.RefreshAllTiles();
        WallMap.GetComponent<TilemapCollider2D>().enabled = false;
        WallMap.GetComponent<TilemapCollider2D>().enabled = true;
        var bound = new Bounds(bridgeInfo.CenterPos, LandDist + BridgeSize);
        UpdateTGSCellTag(bridgeInfo.CenterPos, (int) bound.size.x, (int) bound.size.y);
        UpdateGraphs(bound);
        UpdateEx.NextFrameRun(() =>
        {
            OnSpawnBridge?.Invoke(tempBridge);
        }, UpdateEx.UpdateType.Fixed, UpdateEx.TimeType.Default, UpdateEx.InstanceType.Default);
    }
    // 生成时，不扣金币
    public Building SpawnBarrier(Vector3 pos, EPropId rbId, Transform parent)
    {
        GameObject prefab = PropManager.GetPropGO(rbId);
        var building = GameManager.Instance.Spawn(prefab, pos, parent)?.GetComponent<Building>();
        if (building)
        {
            if (IsAvailLandPos(pos, building.GetWidthHeight().x, building.GetWidthHeight().y))
            {
                BuildManager.Instance.ConfirmBuild(building.transform, true);
                return building;
            }

            BuildManager.Instance.RemoveBuild(building.transform, false);
        }
        return null;
    }
    /// <summary>
    /// Positions in PosPropDict are offsets from the land center. Props whose footprint is not all
    /// Land are skipped rather than moved.
    /// </summary>
    public void SpawnLandProp(FLandInfo landInfo)
    {
        foreach (var (landPropPos , id) in landInfo.PosPropDict)
        {
            Vector3 propPos = landInfo.CenterPos + landPropPos;
            if (id == EPropId.none)
            {
                // 1% 概率生成地形装饰
                if (GameManager.Instance.SceneManager_TD.LandDecoration.Count > 0 && UnityEngine.Random.value < 0.01f && Instance.IsAvailLandPos(propPos))
                {
                    GameManager.Instance.Spawn(
                        GameManager.Instance.SceneManager_TD.LandDecoration.RandomItem(), propPos, landInfo.transform);
                }
                continue;
            }
            
            GameObject prefab = PropManager.GetPropGO(id);
            if (Instance.IsAvailLandPos(propPos, prefab.GetComponent<Building>().GetWidthHeight().x,
                    prefab.GetComponent<Building>().GetWidthHeight().y))
            {
                var temp = GameManager.Instance.Spawn(prefab, propPos, landInfo.transform);
                temp.GetComponent<Building>()?.Establish(landInfo);
                temp.DOPunchScale(Vector3.one * 0.25f, 0.2f, 2).SetUpdate(false); // 生成的时候有抖动表现
            }
        }
    }

    /// <summary>
    /// Scans a rectangle around the land. With wBridge it is LandSize plus a bridge on each side,
    /// without it just LandSize, e.g. 14x12 or 10x8 for LandSize (10,8) and BridgeSize (2,2).
    /// Walkable cell centers are returned moved down half a unit to the cell's bottom edge, in a
    /// new list each call.
    /// </summary>
    public List<Vector3> GetAllAvailiableLandPos(FLandInfo land, bool wBridge = true)
    {
        List<Vector3> availiableLandPos = new List<Vector3>();
        if (land == null)
        {
            return availiableLandPos;
        }

        for (int i = 0;
             i < LandDist.x + (wBridge ? BridgeSize.x : -BridgeSize.x);
             i++)
        {
            for (int j = 0;
                 j < LandDist.y + (wBridge ? BridgeSize.y : -BridgeSize.y);
                 j++)
            {
                Vector3 landPos = land.CenterPos + new Vector3(
                    i - (LandDist.x + (wBridge ? BridgeSize.x : -BridgeSize.x)) * 0.5f + 0.5f,
                    j - (LandDist.y + (wBridge ? BridgeSize.y : -BridgeSize.y)) * 0.5f + 0.5f);

                if (IsAvailWalkPos(landPos))
                {
                    availiableLandPos.Add(landPos + Vector3.down * 0.5f);
                }
            }
        }

        return availiableLandPos;
    }
    //使用列表池优化GC
    public List<Vector3> GetAllAvailableLandPosNonAlloc(FLandInfo land, bool wBridge = true)
    {
        // The list comes from ListPool, even for a null land, so every result must go back through
        // ReleaseGetAllAvailableLandPos.
        List<Vector3> availablePos = ListPool<Vector3>.Get();
        if (land == null)
        {
            return availablePos;
        }

        for (var x = 0; x < LandDist.x + (wBridge ? BridgeSize.x : -BridgeSize.x); x++)
        {
            for (var y = 0; y < LandDist.y + (wBridge ? BridgeSize.y : -BridgeSize.y); y++)
            {
                var landPos = land.CenterPos + new Vector3(
                    x - (LandDist.x + (wBridge ? BridgeSize.x : -BridgeSize.x)) * 0.5f + 0.5f,
                    y - (LandDist.y + (wBridge ? BridgeSize.y : -BridgeSize.y)) * 0.5f + 0.5f);

                if (IsAvailWalkPos(landPos))
                {
                    availablePos.Add(landPos + Vector3.down * 0.5f);
                }
            }
        }
        return availablePos;
    }
    //外部搭配调用
    public void ReleaseGetAllAvailableLandPos(List<Vector3> list)
    {
        // Returns the pooled list; the caller must not use it after this call.
        ListPool<Vector3>.Release(list);
    }

    /// <summary>
    /// Same scan as GetAllAvailiableLandPos but accepts any cell IsOnLand reports, so walls and
    /// buildings count too.
    /// </summary>
    public List<Vector3> GetAllOnLandPos(FLandInfo land, bool wBridge = true)
    {
        List<Vector3> availiableLandPos = new List<Vector3>();
        if (land == null)
        {
            return availiableLandPos;
        }

        for (int i = 0;
             i < LandDist.x + (wBridge ? BridgeSize.x : -BridgeSize.x);
             i++)
        {
            for (int j = 0;
                 j < LandDist.y + (wBridge ? BridgeSize.y : -BridgeSize.y);
                 j++)
            {
                Vector3 landPos = land.CenterPos + new Vector3(
                    i - (LandDist.x + (wBridge ? BridgeSize.x : -BridgeSize.x)) * 0.5f + 0.5f,
                    j - (LandDist.y + (wBridge ? BridgeSize.y : -BridgeSize.y)) * 0.5f + 0.5f);

                if (IsOnLand(landPos))
                {
                    availiableLandPos.Add(landPos + Vector3.down * 0.5f);
                }
            }
        }

        return availiableLandPos;
    }

    public FLandInfo GetLandByPos(Vector3 checkPos)
    {
        foreach (var land in Instance.posLandDict)
        {
            // Coordinates are rounded to one decimal; x counts both edges, while y's upper edge is
            // excluded. For example, a land at the origin of size (10,8) matches 5.04 on x, but
            // 3.96 rounds to 4.0 and fails on y.
            if (land.Key.x + LandSize.x * 0.5f  >= Math.Round(checkPos.x, 1)
                && land.Key.x - LandSize.x * 0.5f <= Math.Round(checkPos.x, 1)
                && land.Key.y + LandSize.y * 0.5f > Math.Round(checkPos.y, 1)
                && land.Key.y - LandSize.y * 0.5f <= Math.Round(checkPos.y, 1))
            {
                return land.Value;
            }
        }

        return null;
    }
    /// <summary>
    /// 查找距离某个点最近的大陆里的大陆上的空点，同时只检查不相连的方向(软件库类逻辑)，部分情况找不到（如战舰）
    /// </summary>
    /// <param name="checkPos"></param>
    /// <param name="bTotalEmpty"></param>
    /// <returns></returns>
    public Vector3 GetClosestAvailLandPos(Vector3 checkPos, bool bTotalEmpty = false , bool bIgnoreCenterLand = true) 
    {
        if (bTotalEmpty ? IsAvailEmptyPos(checkPos) : IsAvailWalkPos(checkPos))
        {
            return checkPos;
        }

        // Ring radii run 1.5, 2.5 … 30.5. In each ring, the offset walks from (0, size-0.5) toward
        // the diagonal, staying between the inner and outer radius. For example, ring 1.5 tests
        // (0,1) and then (1,1), and ring 2.5 tests (0,2) and then (1,2).
        for (var size = 1.5f; size <= 30.5f; size++)
        {
            Vector3 offset = new Vector3(0, size - 0.5f);
            while (true)
            {
                Vector3 targetPos = CheckAllSymmetryPos(checkPos, offset,bTotalEmpty,bIgnoreCenterLand);

                // CheckAllSymmetryPos hands back checkPos when none of the reflections pass;
                // because the offset is never zero, any other result is a hit.
                if (targetPos != checkPos)
                {
                    return targetPos;
                }
                    
                if (offset.x == offset.y)
                {
                    break;
                }
                //X+1 距离判断
                Vector3 offsetPlusX = offset + Vector3.right;
                float size2 = size * size;
                // A step to the right is taken while it stays inside the outer radius.
                if (offsetPlusX.sqrMagnitude < size2)
                {
                    offset = offsetPlusX;
                    continue;
                }
                //Y-1 距离判断
                Vector3 offsetMinusY = offset + Vector3.down;
                float smallerSizeSquare = (size - 1) * (size - 1);
                // Otherwise a step down is taken while it stays outside the inner radius.
                if (smallerSizeSquare < offsetMinusY.sqrMagnitude)
                {
                    offset = offsetMinusY;
                    continue;
                }
                
                if (offsetMinusY.x == offsetMinusY.y)
                {
                    break;
                }
                //X+1 距离判断
                Vector3 offsetPlusXMinusY = offsetMinusY + Vector3.right;
                // As a last option a diagonal step is taken; if that leaves the band too, the ring
                // is done.
                if (smallerSizeSquare < offsetPlusXMinusY.sqrMagnitude  && offsetPlusXMinusY.sqrMagnitude < size2)
                {
                    offset = offsetPlusXMinusY;
                    continue;
                }
                
                break;
            }
        }

        return checkPos;
    }

    /// <summary>
    /// 检查对称的位置
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="offset"></param>
    /// <param name="bTotalEmpty"></param>
    /// <returns></returns>
    private Vector3 CheckAllSymmetryPos(Vector3 pos, Vector3 offset, bool bTotalEmpty,  bool bIgnoreCenterLand)
    {
        Vector3 symmetryPos = pos + offset;
        if (CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }
        symmetryPos = pos + new Vector3(offset.x, -offset.y);
        if (CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }
        symmetryPos = pos + new Vector3(-offset.x, +offset.y);
        if (offset.x != 0 && CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }
        symmetryPos = pos + new Vector3(-offset.x, -offset.y);
        if (offset.x != 0 && CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }
        symmetryPos = pos + new Vector3(offset.y, offset.x);
        if (offset.x != offset.y && CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }
        symmetryPos = pos + new Vector3(-offset.y, offset.x);
        if (offset.x != offset.y && CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }
        symmetryPos = pos + new Vector3(offset.y, -offset.x);
        if (offset.x != offset.y && offset.x != 0 && CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }
        symmetryPos = pos + new Vector3(-offset.y, -offset.x);
        if (offset.x != offset.y && offset.x != 0 && CheckAvilePos(symmetryPos, bTotalEmpty, bIgnoreCenterLand))
        {
            return symmetryPos;
        }

        return pos;
    }
    /// <summary>
    /// 判断是否处在某个大陆的范围内
    /// </summary>
    /// <param name="pos"> 坐标 </param>
    /// <param name="bIgnoreCenterLand"> 是否忽略中心大陆部分的坐标 </param>
    /// <returns></returns>
    private bool CheckAvilePos(Vector3 pos, bool bTotalEmpty,bool bIgnoreCenterLand)
    {
        if (!bIgnoreCenterLand && pos.x < LandSize.x && pos.x > -LandSize.x
                                                     && pos.y < LandSize.y && pos.y > -LandSize.y)
        {
            return false;
        }
        
        if (bTotalEmpty ? IsAvailEmptyPos(pos) : IsAvailWalkPos(pos))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 查找距离某个点最近的大陆 
    /// </summary>
    /// <param name="checkPos"></param>
    /// <returns></returns>
    public FLandInfo GetClosestLand(Vector3 checkPos)
    {
        var minSqrMagnitude = float.PositiveInfinity;
        FLandInfo closestLand = null;
        
        if (posLandDict.Count <= 0)
        {
            return null;
        }
        foreach (var land in posLandDict)
        {
            if (land.Value == null || !land.Value.transform)
            {
                continue;
            }

            float newSqrMagnitude =
                (float) Math.Round((double) Vector3.SqrMagnitude(land.Value.transform.position - checkPos), 1);
            if (newSqrMagnitude <= minSqrMagnitude)
            {
                if (closestLand == null || newSqrMagnitude < minSqrMagnitude ||
                    land.Value.DistToCenter >= closestLand.DistToCenter)
                {
                    closestLand = land.Value;
                }

                minSqrMagnitude = newSqrMagnitude;
            }
        }

        return closestLand;
    }

    /// <summary>
    /// The physics mode counts Land-layer colliders at the point; with bPatchLand at least two are
    /// needed. The tag mode accepts any tag other than Ground and -1, so walls and buildings count.
    /// </summary>
    public virtual bool IsOnLand(Vector3 pos, bool bPhysics = false,bool bPatchLand = false)
    {
        if (bPhysics)
        {
            var cols = EasyPhysics.OverlapPointAll(pos, ELayer.Land.AsMask());
            var overlapCount = EasyPhysics.TryLength(cols);
            EasyPhysics.Release(cols);
            if (!bPatchLand && overlapCount > 0)
            {
                return true;
            }

            if (bPatchLand && overlapCount > 1)
            {
                return true;
            }
        }
        else
        {
            if (GetCellTag(pos) != (int) ELayer.Ground && GetCellTag(pos) != -1)
            {
                return true;
            }

            return false;
        }

        return false;
    }
    
    /// <summary>
    /// True only when pos is exactly one mission LandDist step from the land center along one axis
    /// and the land prefab lists that direction as open. For example, center (0,0) with LandDist
    /// (12,10) accepts (12,0), but (12,0.01) fails because the other axis must be exactly 0.
    /// </summary>
    public static bool IsPosConnectableToLand(FLandInfo land, Vector3 pos)
    {
        float dx =Mathf.Abs(land.CenterPos.x - pos.x);
        float dy =Mathf.Abs(land.CenterPos.y - pos.y);
        bool connect = (Mathf.Approximately( dx, GameManager.Instance.SceneManager_TD.currentMission.LandDist.x) && dy == 0)
                       || (Mathf.Approximately( dy, GameManager.Instance.SceneManager_TD.currentMission.LandDist.y) &&
                           dx == 0);
        connect = connect && land.landPrefab.AvailEmptyDir.Contains((pos - land.CenterPos).GetDirByVector3());
        return connect;
    }
    
    
    /// <summary>
    /// 是否可通行, 所有的浅水区域, 大陆上, 都返回true
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    
    public virtual bool IsAvailWalkPos(Vector3 pos)
    {
        // Ground and -1 are not in the list, so off-map cells and cells a land marks as Ground are
        // never walkable.
        int tag = GetCellTag(pos);
        return tag == (int) ELayer.Land ||
               tag == (int) ELayer.Door ||
               tag == (int) ELayer.PlayerInteract ||
               tag == (int) ELayer.Snow ||
               tag == (int) ELayer.Item ||
               tag == (int) ELayer.Bridge;
    }

    
    /// <summary>
    /// 是否是完全空白的位置
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public virtual bool IsAvailEmptyPos(Vector3 pos)
    {
        // Adds a half-unit box probe against enemies, platforms, torches, patch lands and sea
        // lands; any hit makes the spot not empty even if it is walkable.
        var enemyMask = (int) GameManager.Instance.EnemyLayers | ELayer.Platform.AsMask() | ELayer.Torch.AsMask()
                     | ELayer.PatchLand.AsMask() | ELayer.SeaLand.AsMask();
        if (!EasyPhysics.OverlapBox(pos, Vector2.one * 0.5f, 0, enemyMask) && IsAvailWalkPos(pos))
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// 判定两个Pos是否是在同一个格子（防止到边界获取到切线）
    /// </summary>
    /// <param name="pos1"></param>
    /// <param name="pos2"></param>
    
    public bool IsOnSameTile(Vector3 pos1,Vector3 pos2)
    {
        // Uses Manhattan distance: (0,0) and (0.3,0.2) give 0.5 and pass, while (0.3,0.3) gives
        // 0.6 and fails.
        return Mathf.Abs(pos1.x - pos2.x) + Mathf.Abs((pos1.y - pos2.y)) <= 0.5f;
    }

    public Vector3 SnapToGridPos(Vector3 pos)
    {
        // With 1x1 cells anchored at the origin, (2.7,-0.2) falls in cell (2,-1) and snaps to
        // (2.5,-0.5).
        return MyGrid.GetCellCenterWorld(MyGrid.WorldToCell(pos));
    }

    /// <summary>
    /// 得到获取tag，Target Map和Path Find Map的集合后的结果,来自TCS
    /// </summary>
    /// <returns></returns>
    public int GetCellTag(Vector3 pos)
    {
        // Returns -1 both when no grid exists and when the point lies outside it, the same value
        // SetupGraphsTGS uses for unclaimed cells.
        if (TGS)
        {
            var cell = TGS.CellGetAtPosition(SnapToGridPos(pos), true);
            if (cell != null)
            {
                return TGS.CellGetTag(cell.index);
            }
        }
        return -1;
    }

    /// <summary>
    /// 坐标是否在LandManager的格子上(大陆范围内)
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    public bool IsAvailLandPos(Vector3 pos, int width = 1, int height = 1)
    {
        // Footprint samples run right and up from pos, each lifted half a unit. Every cell must be
        // exactly Land, so PlayerInteract or Bridge cells fail. For example, 2x1 at (3,0) checks
        // (3,0.5) and (4,0.5). A zero width or height checks nothing and returns true.
        for (var i = 0; i < width; i++)
        {
            for (var j = 0; j < height; j++)
            {
                Vector3 newPos = pos + new Vector3(i,j + 0.5f);
                if (GetCellTag(newPos) != (int) ELayer.Land)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// 根据场景名设置大陆环境
    /// </summary>
    /// <param name="name"></param>
    public void SetLandEnv(string name)
    {
        // Only this scene name changes anything; any other name leaves the environment as it is.
        if (name == "Sea_iii")
        {
            // 场景中如果有云朵层，改变它的云朵颜色
            var cloudGroup = BG.transform.Find("CloudGroup");
            // Scenes without a CloudGroup under the background, or without its sprite group
            // component, are skipped quietly.
            if (cloudGroup)
            {
                var cloudComp = cloudGroup.GetComponent<RandomSpriteGroup>();
                if (cloudComp)
                {
                    cloudComp.Init(cloudComp.sea3Sprites, 6f, false);
                    cloudComp.HideTransparencyController();
                    cloudComp.SetCloudColor(new Color(0f, 0f, 0f, 1f), 0.35f);
                }
            }
        }
    }
}
