/*
 * Singleton that runs building placement, moving, hold-to-remove and rally-flag bookkeeping on the
 * tile grid. BeginBuild records the prop id, and SetNewBuilding attaches the transform being
 * placed. IsAvailBuildPos validates cells, ConfirmBuild establishes the building, and CancelBuild
 * either restores a moved building or despawns a new one. EndBuild resets the shared newBuilding,
 * newBuildingId and lastBuildPos state. Removal runs BeginRemove, then RemovingBuild, after which
 * Update times the hold and calls TearDownBuild, and EndRemove closes it. Other systems follow
 * progress through the UnityAction events, and card-type info is resolved through base and
 * rotation prop ids.
 */
using System;
using System.Collections.Generic;
using Framework.Physics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using I2.Loc;
using DG.Tweening;
using Spine.Unity;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

public class BuildManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Seconds of real time a building must be held before Update tears it down. It is measured
    /// with Time.realtimeSinceStartup, so the 0.1 time effect set by BeginRemove does not lengthen
    /// it.
    /// </summary>
    protected float removeInterval = 0.6f;
    /// <summary>
    /// Assigned in Awake; a later instance destroys the earlier one's GameObject and replaces it.
    /// </summary>
    public static BuildManager Instance;
    /// <summary>
    /// Keyed by footprint shape; Odin's SerializedMonoBehaviour base lets these dictionaries be
    /// filled in the inspector.
    /// </summary>
    public Dictionary<ESpace, Sprite> SpaceSpriteDict = new Dictionary<ESpace, Sprite>();
    public Dictionary<ESpace, GameObject> SpaceBuildingTempleteDict = new Dictionary<ESpace, GameObject>();

    [HideInInspector]
    public bool bRemovingBd;
    [HideInInspector]
    public Transform removeBuilding;
    [HideInInspector]
    public UICraftProgress removingProgressBar;
    protected float beginRemovingTime;
    
    [HideInInspector]
    public Transform newBuilding;
    [HideInInspector]
    public EPropId newBuildingId = EPropId.none;
    /// <summary>
    /// Snapped previous position of a building picked up for moving. The zero vector means "none",
    /// which tells CancelBuild to despawn rather than put it back.
    /// </summary>
    public Vector3 lastBuildPos;
    public List<Sprite> TowerBaseSprite = new List<Sprite>();
    /// <summary>
    /// Keyed by base or rotation prop ids; GetCardTypeInfo maps other ids onto these keys.
    /// </summary>
    public Dictionary<EPropId, FCardTypeInfo> AllCardTypeInfo = new Dictionary<EPropId, FCardTypeInfo>();
    
    [HideInInspector]
    public List<FCardInfo> DiscardCards = new List<FCardInfo>();
    [HideInInspector]
    public List<FCardInfo> InHandCards = new List<FCardInfo>();
    [HideInInspector]
    public List<FCardInfo> InPileCards = new List<FCardInfo>();
    /// <summary>
    /// Rebuilds one shared list on every get, in the order hand, pile, discard. A caller keeping
    /// the result sees it overwritten by the next get.
    /// </summary>
    public List<FCardInfo> AllCards
    {
        get
        {
            allCards.Clear();
            allCards.AddRange(InHandCards);
            allCards.AddRange(InPileCards);
            allCards.AddRange(DiscardCards);
            return allCards;
        }
    }

    private List<FCardInfo> allCards = new List<FCardInfo>();

    /// <summary>
    /// Sums getTimes over card types that IsMajorBd accepts; PublicCardGetTimes sums the rest, so
    /// the two add up to the total.
    /// </summary>
    public int MajorCardGetTimes
    {
        get
        {
            int times = 0;
            foreach (var id in AllCardTypeInfo.Keys)
            {
                if (PropManager.IsMajorBd(id))
                {
                    times += AllCardTypeInfo[id].getTimes;
                }
            }
            return times;
        }
    }

    public int PublicCardGetTimes
    {
        get
        {
            int times = 0;
            foreach (var id in AllCardTypeInfo.Keys)
            {
                if (!PropManager.IsMajorBd(id))
                {
                    times += AllCardTypeInfo[id].getTimes;
                }
            }
            return times;
        }
    }

    [HideInInspector]
    public UnityAction<EPropId, int> OnBeginBuild;
    [HideInInspector]
    public UnityAction<Building> OnSetNewBuilding;
    [HideInInspector]
    public UnityAction<Building> OnEndBuild;
    [HideInInspector]
    public UnityAction<Building> OnConfirmBuild;
    [HideInInspector]
    public UnityAction<Building, bool> OnRemoveBuild;
    [HideInInspector]
    public UnityAction OnTeardownBuilding;
    [HideInInspector]
    public UnityAction OnBeginRemoveBd;
    [HideInInspector]
    public UnityAction OnEndRemoveBd;
    [HideInInspector]
    public UnityAction<Building> OnCancelBd;
    [HideInInspector]
    public UnityAction<Building, bool> OnPreRemoveBuilding;
    [HideInInspector]
    public UnityAction<Building> OnAddRallyFlagFollower;
    [HideInInspector]
    public UnityAction<Building> OnRemoveRallyFlagFollower;
    [HideInInspector]
    public UnityAction<Building, Vector3> OnDragBuildingToNewGrid;   // 多格建筑拖动到grid调用，如果是1*1格子建筑不调用（同OnSetNewBuilding里检查）
    [HideInInspector]
    public UnityAction<Building> OnDragBuilding;   // 点击可以拖动建筑时调用

    //保存所有在场放置物
    public List<Building> PlacedBuildingsList = new List<Building>();
    //放置物类型管理
    [HideInInspector]
    public Dictionary<EPropId, Building> RallyFlagDict = new Dictionary<EPropId, Building>();
    public List<CraftBarrack> FollowRallyFlagBarrack = new List<CraftBarrack>();//有服从特定集结旗的兵营(包括未解锁的)
    /// <summary>
    /// Incremented by every ConfirmBuild and RemoveBuild call, including RemoveBuild calls that
    /// return early; DestroyBuilding leaves it unchanged.
    /// </summary>
    public int buildVersion = 1;
    
    /// <summary>
    /// When set, RemovingBuild ignores every transform except this one.
    /// </summary>
    public Transform certainBdToRmv;

    private void Awake()
    {
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }
        Instance = this;
        // Clearing on unload keeps these collections from holding buildings of the scene that just
        // went away.
        SceneManager.sceneUnloaded += (scene =>
        {
            FollowRallyFlagBarrack.Clear();
            PlacedBuildingsList.Clear();
            RallyFlagDict.Clear();
        });
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (CutsceneManager.Instance)
            {
                CutsceneManager.Instance.OnCutsceneBegin -= EndRemove;    // 要先取消再 +=，避免重复
                CutsceneManager.Instance.OnCutsceneBegin -= CancelBuild;
                CutsceneManager.Instance.OnCutsceneBegin += EndRemove;
                CutsceneManager.Instance.OnCutsceneBegin += CancelBuild;
            }
        };
    }

    void OnEnable()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Both must be set, so the timer only runs after RemovingBuild. Example: hold started at
        // 10.0 s real time; at 10.6 the elapsed 0.6 reaches removeInterval and TearDownBuild runs.
        // TearDownBuild clears removeBuilding, so it fires once.
        if (removeBuilding && removingProgressBar)
        {
            float totalRemoveTime = Time.realtimeSinceStartup - beginRemovingTime;
            removingProgressBar.UpdateBar(totalRemoveTime, removeInterval);
            if (totalRemoveTime >= removeInterval)
            {
                TearDownBuild();
            }
        }
    }

    /// <summary>
    /// Walks the footprint's bounding box from the transform origin and adds one world position per
    /// occupied cell. L shapes skip their notch: a 2×2 box of ESpace.l drops (1,1) and yields three
    /// positions.
    /// </summary>
    public static List<Vector3> GetBdPlacePos(Building bdComp)
    {
        List<Vector3> bdPlacePos = new List<Vector3>();
        for (int w = 0; w < bdComp.GetWidthHeight().x; w++)
        {
            for (int h = 0; h < bdComp.GetWidthHeight().y; h++)
            {
                if (bdComp.space == ESpace.l && w == 1 && h == 1
                    || bdComp.space == ESpace.rL && w == 1 && h == 0
                    || bdComp.space == ESpace.rrL && w == 0 && h == 0
                    || bdComp.space == ESpace.rrrL && w == 0 && h == 1)
                {
                    continue;
                }
                bdPlacePos.Add(bdComp.transform.position + new Vector3(w, h));
            }
        }
        return bdPlacePos;
    }

    /// <summary>
    /// Example: price 25 with percentage 0.5 gives 12.5, floored to 12 coins.
    /// </summary>
    public static int GetRemoveBdReturnPrice(Building building)
    {
        float pctg = GameManager.Instance.removeBdReturnCoinPctg.Value;
        return Mathf.FloorToInt(building.GetPrice() * pctg);
    }

    //任务：判断是否有能被放置的位置（瓦片寻路，非服务兵寻路）
    public virtual bool IsAvailBuildPos(Building buildComp, Vector3 checkPos)
    {
        for (int w = 0; w < buildComp.GetWidthHeight().x; w++)
        {
            for (int h = 0; h < buildComp.GetWidthHeight().y; h++)
            {
                if (buildComp.space == ESpace.l && w == 1 && h == 1
                    || buildComp.space == ESpace.rL && w == 1 && h == 0
                    || buildComp.space == ESpace.rrL && w == 0 && h == 0
                    || buildComp.space == ESpace.rrrL && w == 0 && h == 1)
                {
                    continue;
                }
                Vector3 pos = checkPos + new Vector3(w, h + 0.5f);   // 使得跨x.5格子的物体能采集到
                
                //变异火把，只有能点燃区域时才能摆放
                SceneManagerTorchRelay sceneManagerTorchRelay = GameManager.Instance.SceneManager_TD as SceneManagerTorchRelay;
                if (PropManager.IsTorch(buildComp.id) && sceneManagerTorchRelay)
                {
                    // The cell needs an AvailTorchPos entry at exactly this half-offset position
                    // with a count above zero, and it must also carry the land tag.
                    bool torchCountEnough = sceneManagerTorchRelay.AvailTorchPos.ContainsKey(pos) && 
                                            sceneManagerTorchRelay.AvailTorchPos[pos] > 0;
                    bool inTorchArea = LandManager.Instance.GetCellTag(pos) == (int)ETilemapTag.land;
                    return torchCountEnough && inTorchArea;
                }

                if (buildComp.id == EPropId.pi_roadBlock_s || buildComp.id == EPropId.pi_bomb)  // 路障
                {
                    // A barrier-tagged cell is accepted only when the object is already on the
                    // placed-building layer; otherwise only land cells pass.
                    if (buildComp.gameObject.layer == (int)ELayerEnum.PlacedBuildingLayer   // 防止低级路障替换高级路障
                        && LandManager.Instance.GetCellTag(pos) == (int)ETilemapTag.barrier)
                    {
                        return true;
                    }
                    else if (LandManager.Instance.GetCellTag(pos) == (int)ETilemapTag.land)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (PropManager.IsPlaceOutItem(buildComp.id))
                {
                    // A place-out item fits only on barrier-tagged cells that hold no Building on
                    // its original layer.
                    if (EasyPhysics.OverlapPoint(pos, 1 << buildComp.GetOrgBdLayer())?.GetComponent<Building>() ||
                       LandManager.Instance.GetCellTag(pos) != (int)ETilemapTag.barrier)  // 限制在围墙外放置
                    {
                        return false;
                    }
                }
                else if (PropManager.IsRallyFlag(buildComp.id))  // 集结旗
                {
                    // 检查制定pos的land瓦片是否可走
                    return LandManager.Instance.IsAvailWalkPos(pos);
                }
                else if (EasyPhysics.OverlapPoint(pos, 1 << buildComp.GetOrgBdLayer())?.GetComponent<Building>())   // 下面要检查该位置存在Building
                {
                    return false;
                }
                else    // 其他建筑
                {
                    if (LandManager.Instance.GetCellTag(pos) != (int)ETilemapTag.land)  // 限制只能放land里
                    {
                        return false;
                    }
                }
                //默认返回true
            }
        }

        // Reached only when every occupied cell passed the general checks without an early return.
        return true;
    }

    /// <summary>
    /// Scans the one-cell ring around the footprint box with the four corners excluded, plus the L
    /// notch, which also counts as outside. It returns false at the first such cell that is land
    /// and free of buildings, so true means no open neighbour. Example: a 1×1 building checks
    /// (-1,0), (1,0), (0,-1) and (0,1).
    /// </summary>
    public virtual bool IsNoEmptyPosSurrounding(Building buildComp)
    {
        for (int w = -1; w < buildComp.GetWidthHeight().x + 1; w++)
        {
            for (int h = -1; h < buildComp.GetWidthHeight().y + 1; h++)
            {
                int buildWidth = buildComp.GetWidthHeight().x;
                int buildHeight = buildComp.GetWidthHeight().y;
                if (w == -1 && h == -1 || w == buildWidth && h == -1 || w == -1 && h == buildHeight ||
                    w == buildWidth && h == buildHeight)//上下左右，排除四角
                {
                    continue;
                }
                // Marks the L shape's empty notch cell so it is tested like a ring cell.
                bool necess = buildComp.space == ESpace.l && w == 1 && h == 1
                                || buildComp.space == ESpace.rL && w == 1 && h == 0
                                || buildComp.space == ESpace.rrL && w == 0 && h == 0
                                || buildComp.space == ESpace.rrrL && w == 0 && h == 1;
                //不是本身，且四周有一个能放置的位置就返回false
                if ((w < 0 || buildWidth <= w || h < 0 || buildHeight <= h) || necess)
                {
                    Vector3 checkPos = buildComp.transform.position + new Vector3(w, h + 0.5f);   // 使得跨x.5格子的物体能采集到
                                    
                    if (PropManager.IsPlaceOutItem(buildComp.id))
                    {
                        if (!EasyPhysics.OverlapPoint(checkPos, 1 << buildComp.GetOrgBdLayer())?.GetComponent<Building>() && 
                            LandManager.Instance.GetCellTag(checkPos) == (int)ETilemapTag.land)
                        {
                            return false;
                        }
                    }
                    else if (!EasyPhysics.OverlapPoint(checkPos, 1 << buildComp.GetOrgBdLayer())?.GetComponent<Building>() && 
                             LandManager.Instance.GetCellTag(checkPos) == (int)ETilemapTag.land)
                    {
                        return false;
                    }
                }
                
            }
        }

        return true;
    }
    

    public virtual void SetNewBuilding(Transform newBd, bool moveBuilding = false, bool spawnIndicator = true)
    {
        // Stored before the component check, so a transform without a Building is still what
        // CancelBuild sees.
        newBuilding = newBd;
        Building buildingComp = newBd.GetComponent<Building>();
        if (!buildingComp)
        {
            CancelBuild();
            return;
        }
        
        // Moves the building to the build layer and unestablishes it before any graph update, so
        // its own cells no longer count as occupied.
        buildingComp.ToBuildLayer();
        buildingComp.UnEstablish(moveBuilding);
        if (moveBuilding)
        {
            // For a move, frees the old area in the path graphs and cell tags. The position is
            // snapped half a cell up, then shifted back down by half, so the stored value keeps
            // the transform's half-cell offset.
            LandManager.Instance.UpdateGraphs(buildingComp.GetBound(), false);
            LandManager.Instance.UpdateTGSCellTag(buildingComp);
            lastBuildPos = LandManager.Instance.SnapToGridPos(newBuilding.transform.position + Vector3.up * 0.5f) + Vector3.down * 0.5f;
        }
        else
        {
            // Zero marks a brand-new placement; see lastBuildPos.
            lastBuildPos = new Vector3();
        }
        OnSetNewBuilding?.Invoke(buildingComp);
        LandManager.Instance.ShowGridByBuilding(buildingComp);

        // Barracks spawn their servant data and indicator only when spawnIndicator is true.
        if (newBd.TryGetComponent<CraftBarrack>(out var barrack) && spawnIndicator)
        {
            barrack.SpawnServantForData();
            barrack.SpawnServantIndicator();
        }
        
        CheckBond(buildingComp);
    }

    /// <summary>
    /// Tints the first SpriteRenderer on the root, or else on any child including inactive ones,
    /// unless it is named "shadow" or disabled. A Spine skeleton in the children is tinted too.
    /// </summary>
    public void SetBdColor(ref Transform bd, Color color)
    {
        if (!bd) return;
        var sr = bd.GetComponent<SpriteRenderer>();
        if (sr == null) sr = bd.GetComponentInChildren<SpriteRenderer>(true);
        if (sr != null && sr.name != "shadow" && sr.enabled)
        {
            sr.color = color;
        }

        if (bd.GetComponentInChildren<SkeletonAnimation>())
        {
            bd.GetComponentInChildren<SkeletonAnimation>().Skeleton.SetColor(color);
        }
    }

    public virtual void ConfirmBuild(Transform inBd, bool bShowEffect = true)
    {
        buildVersion++;
        // Must be computed before EndBuild, which nulls newBuilding.
        bool isNewBuilding = inBd == newBuilding;
        Building buildingComp = inBd.GetComponent<Building>();
        // Kills tweens on the object with completion, so tweened values reach their end state
        // before Establish.
        DOTween.Kill(buildingComp.gameObject, true);
        // Land info is taken from the current position and handed to Establish.
        FLandInfo landInfo = LandManager.Instance.GetLandByPos(inBd.position);
        
        if (buildingComp && PropManager.IsRallyFlag(buildingComp.id))
        {
            RallyFlagDict.AddOrEdit(buildingComp.id, buildingComp);
        }
        
        if (isNewBuilding)
        {
            // EndBuild clears placement state, returns the building to its original layer and
            // resets its colour before it is established.
            EndBuild(buildingComp);
        }
        buildingComp.Establish(landInfo);
        
        OnConfirmBuild?.Invoke(buildingComp);

        // CancelBuild's restore path uses the default, so putting a moved building back also
        // shakes the camera and plays the sound.
        if (bShowEffect)
        {
            GameManager.Instance.CameraShaker?.ShakeCamera(0.1f);
            AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_build_confirm);
        }
            
    }

    /// <summary>
    /// Starts or restarts a removal hold: the timer is reset on every call and the building turns
    /// red. The bar sits 2 units above the bound centre, relative to the transform.
    /// </summary>
    public void RemovingBuild(Transform bd)
    {
        if (certainBdToRmv != null && certainBdToRmv != bd)
        {
            return;
        }
        this.removeBuilding = bd;
        Building buildingComp = this.removeBuilding.GetComponent<Building>();
        Vector3 offset = buildingComp.GetBound().center  - this.removeBuilding.transform.position + Vector3.up * 2f;
        if (!this.removingProgressBar)
        {
            this.removingProgressBar = UIManager.Instance.CreateRemoveProgress(bd, offset, buildingComp.id);
            this.removingProgressBar.SetImgSprite(null);
        }
        this.removingProgressBar.GetComponentInChildren<BuildPrepBtn>(true).SetupBtn(buildingComp.id);
        this.removingProgressBar.owner = bd;
        this.removingProgressBar.offset = offset;
        this.removingProgressBar.gameObject.SetActive(true);
        this.beginRemovingTime = Time.realtimeSinceStartup;
        SetBdColor(ref bd, Color.red);
    }

    /// <summary>
    /// Restores white, hides the bar and clears removeBuilding, which stops the Update timer; the
    /// bar object is kept for reuse.
    /// </summary>
    public void EndRemovingBuild()
    {
        if (!this.removeBuilding)
        {
            return;
        }
        SetBdColor(ref this.removeBuilding, Color.white);
        this.removingProgressBar.gameObject.SetActive(false);
        this.removeBuilding = null;
    }

    public void TearDownBuild()
    {
        // Removal effects spawn on each occupied cell and use unscaled time, so they play at full
        // speed while removal mode slows time.
        foreach (var pos in GetBdPlacePos(this.removeBuilding.GetComponent<Building>()))
        {
            Transform trans = GameManager.Instance.Spawn(GameManager.Instance.RemoveBdFx, pos);
            trans.GetComponentInChildren<SkeletonAnimation>().UnscaledTime = true;
        }
        // Passes returnMat true so listeners can refund material; OnTeardownBuilding then fires
        // before the hold state is cleared.
        RemoveBuild(this.removeBuilding, true);
        this.OnTeardownBuilding?.Invoke();
        EndRemovingBuild();
    }

    /// <summary>
    /// Order: pre-remove event, colour reset, unestablish, layer restore, despawn. After that come
    /// clearing the move position, refreshing the range indicator, freeing graph and cell tags,
    /// dropping the rally flag, the remove event and the sound.
    /// </summary>
    public virtual void RemoveBuild(Transform removeBd, bool returnMat = false)
    {
        buildVersion++;
        Building buildingComp = removeBd.GetComponent<Building>();
        if (removeBd == null || !removeBd.gameObject.activeSelf || buildingComp == null)
        {
            return;
        }
                                
        OnPreRemoveBuilding?.Invoke(buildingComp, returnMat);
        
        SetBdColor(ref removeBd, Color.white);

        buildingComp.UnEstablish();
        buildingComp.ToOrgLayer();
        GameManager.Instance.Despawn(removeBd);
        lastBuildPos = new Vector3();
        
        // Recreates the range indicator for a building still being placed, or passes null when
        // none is.
        UIManager.Instance.CreateRangeIndicator(newBuilding ? newBuilding.GetComponent<Building>() : null);
        LandManager.Instance.UpdateGraphs(buildingComp.GetBound(), false);
        LandManager.Instance.UpdateTGSCellTag(buildingComp);

        if (PropManager.IsRallyFlag(buildingComp.id))
        {
            RallyFlagDict.Remove(buildingComp.id);
        }
        
        OnRemoveBuild?.Invoke(buildingComp, returnMat);
        
        AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_build_remove);
    }
    
    /// <summary>
    /// destry building
    /// </summary>
    /// <param name="removeBd"></param>
    public virtual void DestroyBuilding(Transform removeBd)
    {
        Building buildingComp = removeBd.GetComponent<Building>();
        if (removeBd == null || !removeBd.gameObject.activeSelf || buildingComp == null)
        {
            return;
        }
                                
        SetBdColor(ref removeBd, Color.white);

        buildingComp.UnEstablish();
        buildingComp.ToOrgLayer();
        GameManager.Instance.Despawn(removeBd);
        lastBuildPos = new Vector3();
        
        UIManager.Instance.CreateRangeIndicator(newBuilding ? newBuilding.GetComponent<Building>() : null);
        LandManager.Instance.UpdateGraphs(buildingComp.GetBound(), false);
        LandManager.Instance.UpdateTGSCellTag(buildingComp);

        if (PropManager.IsRallyFlag(buildingComp.id))
        {
            RallyFlagDict.Remove(buildingComp.id);
        }
    }

    public virtual void CancelBuild()
    {
        if (newBuildingId == EPropId.none)
        {
            return;
        }
        // The local Building component shadows the newBuilding field, so this.newBuilding below
        // still means the transform.
        if (newBuilding)
        {
            var newBuilding = this.newBuilding.GetComponent<Building>();
            // A moved building goes back to its old spot and is confirmed there. ConfirmBuild
            // already calls EndBuild, so the return prevents a second EndBuild.
            if (lastBuildPos != new Vector3())
            {
                this.newBuilding.transform.position = lastBuildPos;
                ConfirmBuild(this.newBuilding);
                return;
            }
            // A new building is despawned and its area freed in the path graphs before the cancel
            // event.
            GameManager.Instance.Despawn(this.newBuilding);
            if (newBuilding)
            {
                LandManager.Instance.UpdateGraphs(newBuilding.GetBound(), false);
                this.OnCancelBd?.Invoke(newBuilding);
            }
        }

        // Also reached when newBuilding is null, which still clears the build id and hides the
        // grid.
        EndBuild(null);
    }

    /// <summary>
    /// buildComp is the confirmed building, or null when the build was cancelled; it is forwarded
    /// to OnEndBuild.
    /// </summary>
    protected void EndBuild(Building buildComp)
    {
        if (newBuilding)
        {
            var placedBuilding = newBuilding.GetComponent<Building>();
            placedBuilding?.ToOrgLayer(); 
            Instance.SetBdColor(ref newBuilding, Color.white);
        }
        // Passing null hides every rally-flag bond and clears the range indicator.
        CheckBond(null);
        
        newBuildingId = EPropId.none;
        newBuilding = null;
        lastBuildPos = new Vector3();
        LandManager.Instance.HideGrid(-1);
        
        // Pairs with BeginUpdateAllPath in BeginBuild.
        WaveManager.Instance?.EndUpdateAllPath();

        // The OnEndBuild call goes through UpdateEx.NextFrameRun instead of being invoked here.
        UpdateEx.NextFrameRun(() => OnEndBuild?.Invoke(buildComp));
    }

    /// <summary>
    /// With a building, shows its bond if it is a rally flag. With null, hides the bonds of every
    /// placed rally flag. Either way the range indicator is rebuilt for the argument.
    /// </summary>
    public void CheckBond(Building checkBd)
    {
        if (checkBd)
        {
            if (PropManager.IsRallyFlag(checkBd.id))
            {
                checkBd.ShowBd(true);
            }
        }
        else
        {
            foreach (var cacheBd in PlacedBuildingsList)
            {
                if (PropManager.IsRallyFlag(cacheBd.id))
                {
                    cacheBd.ShowBd(false);
                }
            }
        }
        UIManager.Instance.CreateRangeIndicator(checkBd);
    }

    /// <summary>
    /// The control indicator methods do nothing unless the place mode is drag-click; SetControlPos
    /// also requires ControlIndicator.smoothMode.
    /// </summary>
    public void ShowControl(Building checkBd, ControlIndicator.ShowMode showMode, 
        System.Action interactCallback = null)
    {
        if (!GameManager.Instance.PlaceModeIsDragClick())
        {
            return;
        }

        UIManager.Instance.ShowControlIndicator(checkBd, showMode, interactCallback);
    }

    public void SetControlPos(Vector3 pos)
    {
        if (!GameManager.Instance.PlaceModeIsDragClick())
        {
            return;
        }
        
        if (ControlIndicator.smoothMode)
        {
            UIManager.Instance.SetControlIndicatorPos(pos);
        }
    }

    public void HideControl()
    {
        if (!GameManager.Instance.PlaceModeIsDragClick())
        {
            return;
        }

        UIManager.Instance.HideControlIndicator();
    }

    /// <summary>
    /// Leaves removal mode first, so building and removing are not both active.
    /// </summary>
    public virtual void BeginBuild(EPropId id, int btnIndex)
    {
        if (bRemovingBd)
        {
            EndRemove();
        }
        this.newBuildingId = id;
        this.OnBeginBuild?.Invoke(id, btnIndex);
        // Path updates begin here and end in EndBuild.
        WaveManager.Instance?.BeginUpdateAllPath();
    }

    public void BeginRemove()
    {
        if (GameManager.Instance.IsGuiding() && GameManager.Instance.SceneManager_TD &&
            GameManager.Instance.SceneManager_TD.currentMission.advance > 1)  // 限制引导模式下使用
        {
            return;
        }
        // Slows time to 0.1; EndRemove sets it back to 1.
        GameManager.Instance.MultiplyTimeEffect(0.1f);
        bRemovingBd = true;
        PlayerController.Instance.AutoZoomIn();
        LandManager.Instance.ShowGrid(LandManager.Instance.PlacedBuildLayer);
        // 重建模式显示建筑绑定的虚线选框
        foreach (var bd in PlacedBuildingsList)
        {
            // Assembly items show their bound outline while removal mode lasts.
            if (PropManager.IsAssemblyItem(bd.id))
            {
                bd.ShowBd(true);
                continue;
            }
        }
        WaveManager.Instance?.BeginUpdateAllPath();
        OnBeginRemoveBd?.Invoke();
    }

    /// <summary>
    /// The guard lets this be called outside removal mode, as the cutscene hook does.
    /// </summary>
    public void EndRemove()
    {
        if (!bRemovingBd)
        {
            return;
        }
        GameManager.Instance.MultiplyTimeEffect(1);
        PlayerController.Instance.AutoResetCamPos();
        bRemovingBd = false;
        
        // Ends any hold in progress so Update cannot tear down after the mode has closed.
        EndRemovingBuild();
        LandManager.Instance.HideGrid((int)LandManager.Instance.PlacedBuildLayer);
        
        WaveManager.Instance?.EndUpdateAllPath();
        OnEndRemoveBd?.Invoke();
    }

    /// <summary>
    /// Duplicates are ignored. The first registration grants the set-rally-flag skill matching the
    /// barrack's flag id.
    /// </summary>
    public void AddFollowRallyFlagBarrack(CraftBarrack barrack)
    {
        if (FollowRallyFlagBarrack.Contains(barrack))
        {
            return;
        }
        FollowRallyFlagBarrack.Add(barrack);
        if (barrack.followFlagId == EPropId.pi_rallyFlag)
        {
            SkillManager.Instance.AddSkill(ESkillId.ps_setRallyFlag);
        }
        else if (barrack.followFlagId == EPropId.pi_rallyFlagNPC)
        {
            SkillManager.Instance.AddSkill(ESkillId.ps_setRallyFlagNPC);
        }

        OnAddRallyFlagFollower?.Invoke(barrack.GetComponent<Building>());
    }

    public void RemoveFollowRallyFlagBarrack(CraftBarrack barrack)
    {
        if (!FollowRallyFlagBarrack.Contains(barrack))
        {
            return;
        }
        FollowRallyFlagBarrack.Remove(barrack);

        // The skill is removed only if no remaining barrack follows the same flag and that flag is
        // present in RallyFlagDict.
        bool removePropSkill = true;
        foreach (var b in FollowRallyFlagBarrack)
        {
            if (b.followFlagId == barrack.followFlagId)
            {
                removePropSkill = false;
            }
        }
        if (barrack.followFlagId == EPropId.pi_rallyFlag && removePropSkill) //若无其他兵营绑定该集结旗，且存在该集结旗
        {
            if (RallyFlagDict.ContainsKey(EPropId.pi_rallyFlag))
            {
                SkillManager.Instance.RemoveSkill(ESkillId.ps_setRallyFlag);
            }
        }
        if (barrack.followFlagId == EPropId.pi_rallyFlagNPC && removePropSkill) //若无其他兵营绑定该集结旗，且存在该集结旗
        {
            if (RallyFlagDict.ContainsKey(EPropId.pi_rallyFlagNPC))
            {
                SkillManager.Instance.RemoveSkill(ESkillId.ps_setRallyFlagNPC);
            }
        }
        OnRemoveRallyFlagFollower?.Invoke(barrack.GetComponent<Building>());
    }

    /// <summary>
    /// First clears the rally state of every servant. Then, for each servant, the AI is paused, a
    /// fresh rally point is set from the barrack and the AI is resumed.
    /// </summary>
    public void ResetAllRallyFlagServant()
    {
        foreach (var barrack in FollowRallyFlagBarrack)
        {
            //需要把之前的路径取消
            foreach (var servant in barrack.containServants)
            {
                servant.localRallyPoint = new Vector3();
                servant.setRally = false;
            }
            //更新兵营管理的所有servant
            for (int i = 0; i < barrack.containServants.Count; i++) 
            {
                Servant s = barrack.containServants[i];
                s.GetComponent<AIController>()?.AIPause();
                s.localRallyPoint = barrack.GetLocalRallyPoint();
                s.GetComponent<AIController>()?.AIResume();
            }
        }
    }

    public FCardTypeInfo GetCardTypeInfo(EPropId id)
    {
        // Upgraded props (level above 1) are looked up by their base id.
        var oldId = id;
        if (PropManager.GetPropLv(id) > 1)
        {
            oldId = PropManager.GetBasePropId(oldId);
        }

        // Up to four lookups along the rotation chain. Example: base B is missing and B rotates to
        // C; C is found and returned. If GetRotateProp returns null, oldId stays the same, the
        // remaining tries repeat the same failed lookup and the method returns null.
        for (int iSwitchTime = 0; iSwitchTime < 4; iSwitchTime++)   // 额外给4次已知轮换道具的机会
        {
            if (AllCardTypeInfo.ContainsKey(oldId))
            {
                return AllCardTypeInfo[oldId];
            }
            if (PropManager.GetRotateProp(oldId) != null)
            {
                oldId = PropManager.GetRotateProp(oldId).id;
            }
        }
        return null;
    }

    /// <summary>
    /// Same resolution as the overload above, but reports success as the return value and the info
    /// through the out parameter.
    /// </summary>
    public bool GetCardTypeInfo(EPropId id, out FCardTypeInfo cardType)
    {
        cardType = null;
        var oldId = id;
        if (PropManager.GetPropLv(id) > 1)
        {
            oldId = PropManager.GetBasePropId(oldId);
        }

        for (int iSwitchTime = 0; iSwitchTime < 4; iSwitchTime++)   // 额外给4次已知轮换道具的机会
        {
            if (AllCardTypeInfo.ContainsKey(oldId))
            {
                cardType = AllCardTypeInfo[oldId];
                return true;
            }
            if (PropManager.GetRotateProp(oldId) != null)
            {
                oldId = PropManager.GetRotateProp(oldId).id;
            }
        }
        return false;
    }

    /// <summary>
    /// Forward rotation cycles l → rL → rrL → rrrL → l, and inverse walks that cycle backwards.
    /// 1×2/2×1 and 1×3/3×1 swap in both directions. Shapes missing from the inverse switch fall
    /// through to the forward switch, and shapes listed in neither come back unchanged.
    /// </summary>
    public static ESpace GetRotateSpace(ESpace eSpace, bool inverse = false)
    {
        if (inverse)
        {
            switch (eSpace)
            {
                case ESpace.oneTwo:
                    return ESpace.twoOne;
                case ESpace.twoOne:
                    return ESpace.oneTwo;
                case ESpace.oneThree:
                    return ESpace.threeOne;
                case ESpace.threeOne:
                    return ESpace.oneThree;
                case ESpace.l:
                    return ESpace.rrrL;
                case ESpace.rL:
                    return ESpace.l;
                case ESpace.rrL:
                    return ESpace.rL;
                case ESpace.rrrL:
                    return ESpace.rrL;
            }
        }
        
        switch (eSpace)
        {
            case ESpace.oneTwo:
                return ESpace.twoOne;
            case ESpace.twoOne:
                return ESpace.oneTwo;
            case ESpace.oneThree:
                return ESpace.threeOne;
            case ESpace.threeOne:
                return ESpace.oneThree;
            case ESpace.l:
                return ESpace.rL;
            case ESpace.rL:
                return ESpace.rrL;
            case ESpace.rrL:
                return ESpace.rrrL;
            case ESpace.rrrL:
                return ESpace.l;
        }

        return eSpace;
    }
}
