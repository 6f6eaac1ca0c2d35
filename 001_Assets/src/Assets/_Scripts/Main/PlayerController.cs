/*
 * Turns EasyTouch touch events and mouse-wheel input into three behaviours: camera panning with
 * inertia, pinch or wheel zoom that springs back into range, and placing a new building or skill
 * circle on the land grid. Per-finger state is kept in dictionaries keyed by fingerIndex, and the
 * touch-up handler is where a gesture's outcome is decided. During a drag, per-frame velocity
 * samples go into DragCameraMoveVector. At release their average becomes cameraScrollVelocity,
 * FixedUpdate decays it, and LateUpdate applies it to the look-around panel. While placing, the
 * pointer is offset, snapped and eased to a grid cell, and touch-up then confirms it with
 * CreateBuilding or FireSkill before EndDragCard and EndDragSkill clean up. AddCoin also keeps the
 * coin total and the per-scene earned and spent statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using DG.Tweening;
using Framework;
using Framework.EventKit;
using Framework.ObjectPoolKit;
using Framework.Physics;
using Framework.UIKit;
using HedgehogTeam.EasyTouch;
using MEC;
using Plugins.CatLib;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = System.Random;

public partial class PlayerController : SerializedMonoBehaviour
{
	/// <summary>
	/// Singleton reference assigned in Awake; if one already exists, an error is logged and the
	/// earlier instance's GameObject is destroyed before this one takes over.
	/// </summary>
	public static PlayerController Instance;

	/// <summary>
	/// When false, touch-up skips the Interactable lookup, so releasing a finger on an object never
	/// calls Interact.
	/// </summary>
	public bool canInteract = true;
	public bool canCloseUIPanel = true;
    
    /// <summary>
    /// Layer mask for the 1x1 overlap box at the release point that looks for Interactable objects
    /// on touch-up.
    /// </summary>
    public LayerMask InteractLayer;
    
    /// <summary>
    /// Coin total; AddCoin and CostCoin are the writers shown here, and both clamp it at zero.
    /// </summary>
    [HideInInspector]
    public IntNotifier Coin = new IntNotifier("Coin");
    
    /// <summary>
    /// Normal zoom range as orthographic size; ZoomCamera lets it overshoot by camOverzoomMargin,
    /// and LateUpdate springs it back. With 7, 13 and margin 1, a gesture can reach 6 to 14 before
    /// settling.
    /// </summary>
    public float camZoomMin = 7f;
    public float camZoomMax = 13f;
    protected float camOverzoomMargin = 1f;

    /// <summary>
    /// Per-second spring rate for zoom overshoot; at 60 fps, 20 * 0.0167 removes about a third of
    /// the overshoot each frame.
    /// </summary>
    protected float zoomBackSpringFactor = 20.0f;
    
    /// <summary>
    /// Base deceleration of inertial camera scroll; FixedUpdate subtracts autoScrollDamp *
    /// fixedDeltaTime per step, scaled by the ramp and the curve below.
    /// </summary>
    protected float autoScrollDamp = 300f;
    /// <summary>
    /// Sampled at 1 - speed/autoScrollVelocityMax, so a fling at full speed reads 1 (full damping)
    /// and a near-stopped glide reads about 0.01 (almost none).
    /// </summary>
    protected AnimationCurve autoScrollDampCurve = new AnimationCurve(
        new Keyframe(0f, 1f, 0f, 0f), 
        new Keyframe(0.7f, 0.9f, -0.5f, -0.5f),
        new Keyframe(1f, 0.01f, -0.85f, -0.85f)
    );
    
    /// <summary>
    /// Inertia speed cap; touch-up clamps the release velocity to this length, and FixedUpdate
    /// divides by it to get the curve input.
    /// </summary>
    protected float autoScrollVelocityMax = 60f;
    
    /// <summary>
    /// The damping ramp after release is clamp01(elapsed * 2), so deceleration grows from zero to
    /// full over the first 0.5 s.
    /// </summary>
    protected float dampFactorTimeMultiplier = 2.0f;
    
    /// <summary>
    /// Rolling window of per-frame drag velocities, at most momentumSamplesCount long; touch-up
    /// averages it into cameraScrollVelocity and clears it.
    /// </summary>
    protected List<Vector3> DragCameraMoveVector = new List<Vector3>();
    
    /// <summary>
    /// A finger that has an entry here counts as dragging the camera; touch-up removes the entry
    /// and turns the drag into inertia, and LateUpdate applies inertia and zoom spring-back only
    /// while this dictionary is empty.
    /// </summary>
    protected Dictionary<int, Vector3> worldMouseDownPos = new Dictionary<int, Vector3>();
    /// <summary>
    /// An entry here marks a placement touch; touch-up handles it in the build branch and returns
    /// before any tap interaction.
    /// </summary>
    protected Dictionary<int, Vector2> screenMouseDownPos = new Dictionary<int, Vector2>();
    protected Dictionary<int, Vector2> viewportMouseDownPos = new Dictionary<int, Vector2>();
    /// <summary>
    /// Active gestures by finger; MoveCameraByDragging averages the first two swipes when more than
    /// one is present, and OnApplicationFocus replays touch-up for each.
    /// </summary>
    protected Dictionary<int, Gesture> gestures = new Dictionary<int, Gesture>();
    private Dictionary<int, float> gestureTime = new Dictionary<int, float>();
    public Dictionary<int, GameObject> startPickedUI = new Dictionary<int, GameObject>();
    public Dictionary<int, GameObject> startPickedGo = new Dictionary<int, GameObject>();
    public Dictionary<int, Gesture> longPressGestures = new Dictionary<int, Gesture>();
    /// <summary>
    /// Paired with dragListeners under the same finger key; touch-up takes the listener off that
    /// ScrollRect's onValueChanged, so both must be added together.
    /// </summary>
    public Dictionary<int, ScrollRect> dragScrollRects = new Dictionary<int, ScrollRect>();
    public Dictionary<int, UnityAction<Vector2>> dragListeners = new Dictionary<int, UnityAction<Vector2>>();
    
    private GameManager _gm;
    /// <summary>
    /// The manager singletons are fetched on first use and then cached in the backing fields.
    /// </summary>
    private GameManager gm => _gm ?? (_gm = GameManager.Instance);
    private BuildManager _bm;
    private BuildManager bm => _bm ?? (_bm = BuildManager.Instance);
    private UIManager _um;
    private UIManager um => _um ?? (_um = UIManager.Instance);
    private LandManager _lm;
    private LandManager lm => _lm ?? (_lm = LandManager.Instance);

    /// <summary>
    /// Blocks pinch zoom and the tap-interaction part of touch-up; drag cleanup and placement
    /// confirmation still run.
    /// </summary>
    public bool disableEasyTouch = false;
    public bool disableDragCard = false;
    
    /// <summary>
    /// Raised by CostCoin with the positive amount, after the coin total has changed.
    /// </summary>
    public UnityAction<int> OnCostCoin;

    [HideInInspector]
    public SkillCircle skillCircle;
    
    public static bool draggingCard = false;  //其他脚本只读，只在这个脚本里写
    public static float draggingCardBeginTimestamp = 0f;
    
    private float _camZoomInit = 0;
    /// <summary>
    /// Reads and writes the orthographic size of the main virtual camera; with no camera, reads
    /// return 11 and writes are dropped.
    /// </summary>
    public float camZoom {
        get {
            if (GameManager.Instance.VirtualCamMain) {
                return GameManager.Instance.VirtualCamMain.m_Lens.OrthographicSize;
            }
            return 11f;
        }
        set {
            if (GameManager.Instance.VirtualCamMain) {
                GameManager.Instance.VirtualCamMain.m_Lens.OrthographicSize = value;
            }
        }
    }
    /// <summary>
    /// First positive orthographic size seen, captured lazily; stays 0 until a virtual camera
    /// exists.
    /// </summary>
    public float camZoomInit {
        get {
            if (_camZoomInit <= 0 && GameManager.Instance.VirtualCamMain) {
                _camZoomInit = GameManager.Instance.VirtualCamMain.m_Lens.OrthographicSize;
            }
            return _camZoomInit;
        }
    }
    /// <summary>
    /// Current size divided by the initial size; with size 13 and initial 11 it returns about 1.18,
    /// and 1 when there is no camera.
    /// </summary>
    public float camZoomFactor {
        get {
            if (GameManager.Instance && GameManager.Instance.VirtualCamMain) {
                return GameManager.Instance.VirtualCamMain.m_Lens.OrthographicSize / camZoomInit;
            }
            return 1f;
        }
    }
    /// <summary>
    /// World-space extent of Camera.main's viewport; for an orthographic camera, x equals 2 * size
    /// * aspect.
    /// </summary>
    public Vector3 camSizeInWorldSpace {
        get {
            return Camera.main.ViewportToWorldPoint(Vector2.one) - Camera.main.ViewportToWorldPoint(Vector2.zero);
        }
    }

    /// <summary>
    /// Zoom that AutoZoomIn moves toward when placing begins.
    /// </summary>
    [SerializeField]
    private float _gridOprationZoom;

    /// <summary>
    /// Zoom and look-around panel position saved by AutoZoomIn; AutoResetCamPos reads them back.
    /// </summary>
    private float _zoomBeforePlacing;
    public bool disableAutoCamMove = false;
    /// <summary> 开始拖拽前摄像机焦点 </summary>
    private Vector2 _camPosBeforePlacing;
    /// <summary>
    /// Set by user input (pinch, wheel, camera drag, screen-edge drag) so that a breakable
    /// AutoMoveCam stops moving or zooming for the rest of its run.
    /// </summary>
    private bool _breakAutoMoveCam;
    private bool _breakAutoZoomCam;
    private CoroutineHandle _autoCamMove;

    /// <summary>
    /// Ascending orthographic-size thresholds; UpdateDetailLayer turns the current zoom into an
    /// index into them.
    /// </summary>
    public List<float> detailLayerByZoom;
    public static int detailLayer = 0;

    protected Vector2 cameraScrollVelocity;

    public bool isDrag;

    /// <summary>
    /// World offset added to the pointer while placing, so the object is drawn away from the
    /// finger.
    /// </summary>
    protected Vector3 mobileBuildOffset;
    protected bool bEnterSafeZone = false;
    
    /// <summary>
    /// Set once a drag passes the pixel threshold; a set value stops touch-up from treating the
    /// release as a tap.
    /// </summary>
    protected bool bMouseMoved;
    protected bool bTouchUI;
    protected bool bTouchControlUI;
    /// <summary>
    /// In drag-click mode, set when the finger is released over a valid cell, so the building waits
    /// for confirmation; while set, single-finger drags may move the camera.
    /// </summary>
    public bool bWaitConfirmBuild;
    public bool bWantDragBuilding;
    /// <summary>
    /// SimpleTap sets mouseClickFlag; LateUpdate moves it into bMouseClicked and schedules a reset
    /// on the next late update, so OnMouseClick stays true for about one frame.
    /// </summary>
    protected static bool mouseClickFlag;
    protected static bool bMouseClicked;
    public static bool OnMouseClick => bMouseClicked;

    protected const int momentumSamplesCount = 5;
    protected float timeRealDragStop;

    /// <summary>
    /// Availability recorded when the building settles on its cell; CreateBuilding reads it and
    /// always resets it.
    /// </summary>
    public bool bPosAvail;
    [HideInInspector]
    public Vector3 placingPosPivot;
    [HideInInspector]
    public Vector3 placingTargetPosPivot;
    /// <summary>
    /// Set by SetupSkillCircle so the next MovingSkillCircle call jumps the circle straight to the
    /// snapped cell.
    /// </summary>
    private bool initSkill;
    /// <summary>
    /// Cleared on touch-up and on every zoom; a release interacts only when the object under the
    /// finger is this same one.
    /// </summary>
    protected Interactable interactableObj;
    /// <summary>
    /// Object whose BeginInteract ran last; Interact ends it before starting another.
    /// </summary>
    protected Interactable lastInteractObj;
    public GameObject currentUI;

    private void Awake() {
        if (Instance) {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;

        // Debug switch that turns on multithreaded 2D physics jobs.
        if (ValueDebug.useMultithreading) {
            UnityEngine.Physics2D.jobOptions = new PhysicsJobOptions2D() { useMultithreading = true };
        }
        
        // When this flag is true, EndDragCard skips AutoResetCamPos.
        disableAutoCamMove = GameManager.Instance.cameraMode.Value;
    }
    protected virtual void Start() {
        // Each subscription here has a matching removal in OnDestroy, so the static EasyTouch
        // events do not keep calling a destroyed controller.
        EasyTouch.On_TouchStart += EasyTouch_On_TouchStart;
        EasyTouch.On_TouchDown += EasyTouch_On_TouchDown;
        EasyTouch.On_TouchUp += EasyTouch_On_TouchUp;
        EasyTouch.On_SimpleTap += EasyTouch_On_SimpleTap;
        EasyTouch.On_Pinch += EasyTouch_On_Pinch;

        canCloseUIPanel = true;
        
        // The first detail-layer evaluation runs on the next frame, not here in Start.
        UpdateEx.NextFrameRun(() => {
            UpdateDetailLayer();
        });
        
        // A screen-edge drag on the look-around panel stops any breakable auto camera move.
        UILookAroundPanel.OnDragByScreenEdge += BreakAutoMoveCam;
    }
    
    protected virtual void OnDestroy() {
        EasyTouch.On_TouchStart -= EasyTouch_On_TouchStart;
        EasyTouch.On_TouchDown -= EasyTouch_On_TouchDown;
        EasyTouch.On_TouchUp -= EasyTouch_On_TouchUp;
        EasyTouch.On_SimpleTap -= EasyTouch_On_SimpleTap;
        EasyTouch.On_Pinch -= EasyTouch_On_Pinch;
        
        UILookAroundPanel.OnDragByScreenEdge -= BreakAutoMoveCam;
    }

    /// <summary>
    /// 获取EventSystem.current.currentInputModule.pointerDrag，通过反射实现
    /// </summary>
    public bool GetPointerDrag(out GameObject pointerDrag, out GameObject pointerEnter)
    {
        pointerDrag = null;
        pointerEnter = null;
        // Reads the private m_InputPointerEvent field of StandaloneInputModule by reflection. Any
        // other module, a missing field or a null event returns false with both outputs null, and
        // pointerEnter can be filled even when the result is false.
        var currentInputModule = EventSystem.current?.currentInputModule;
        switch (currentInputModule)
        {
            case StandaloneInputModule standaloneModule:
                var type = typeof(StandaloneInputModule);
                var fieldInfo = type.GetField("m_InputPointerEvent", BindingFlags.Instance | BindingFlags.NonPublic);
                var pointerEvent = fieldInfo?.GetValue(standaloneModule);
                switch (pointerEvent)
                {
                    case PointerEventData data:
                        pointerDrag = data.pointerDrag;
                        pointerEnter = data.pointerEnter;
                        if (data.pointerDrag != null)
                        {
                            return true;
                        }
                        break;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Called with the pointer's world position while a new building is dragged. It offsets the
    /// point, snaps it to the grid, spawns the building on first use, colours it by availability
    /// and eases it toward a new cell. The building pivot sits 0.5 units below the snapped cell,
    /// and that shift is added back when reporting the cell.
    /// </summary>
    private void MovingNewBd(Vector3 mousePos) {
        if (bm.newBuildingId == EPropId.none) return;
        Vector3 offsetMousePos = mousePos;
        // In scale modes 1 and 2, the screen size in inches is divided by fixed reference sizes,
        // square-rooted and clamped. For example, a 6.4 x 3.0 inch screen gives ratios of about
        // 1.05 and 1.035, so the mode 1 zone width becomes 0.56 / 1.05 ≈ 0.53 of the viewport.
        switch (gm.placingScaleMode.Value) {
            case > 0: {
                var screenSize = new Vector2(Screen.width / Screen.dpi, Screen.height / Screen.dpi);//以HX为基准的dp数
                Vector2 screenRatio = new Vector2(screenSize.x / 5.8f, screenSize.y / 2.8f);//与HX的比值
                screenRatio.x = Mathf.Clamp(Mathf.Pow(screenRatio.x, 0.5f), 0.67f, 1.2f);
                screenRatio.y = Mathf.Clamp(Mathf.Pow(screenRatio.y, 0.5f), 0.67f, 1.5f);
                Vector2 safeZoneBound = new Vector2();
                Vector2 safeZoneMaxBound = new Vector2();
                if (gm.placingScaleMode.Value == 1) {
                    safeZoneBound = new Vector2(0.56f / screenRatio.x, 0.6f / screenRatio.y);
                    safeZoneMaxBound = new Vector2(0.8f / screenRatio.x, 0.8f / screenRatio.y);
                } else if (gm.placingScaleMode.Value == 2) {
                    safeZoneBound = new Vector2(0.33f / screenRatio.x, 0.4f / screenRatio.y);
                    safeZoneMaxBound = new Vector2(0.5f / screenRatio.x, 0.65f / screenRatio.y);
                }

                Vector3 screenPos = Camera.main.WorldToViewportPoint(mousePos);
                // Inside the bottom-right safe zone, the full mobile offset is applied.
                if (screenPos.x > 1 - safeZoneBound.x && screenPos.y < safeZoneBound.y) {
                    offsetMousePos = mousePos + mobileBuildOffset;
                }
                else {
                    //有一种可能，mousePos.x + mobileBuildOffset.x < safeZoneBound.x
                    float percentageX = (1 - safeZoneBound.x - screenPos.x) / (safeZoneMaxBound.x - safeZoneBound.x);
                    // p is how far left of the zone the pointer is, as a fraction of the band
                    // between the inner and outer bounds, and the band is squeezed toward x = 0.
                    // With bounds 0.5 and 0.75 and pointer x 0.375, p = 0.5 and p^1.25 ≈ 0.42,
                    // giving x ≈ 0.29. Lerp clamps, so anything left of the band maps to 0.
                    if (percentageX > 0) {
                        percentageX = Mathf.Lerp(1 - safeZoneBound.x, 0, Mathf.Pow(percentageX, 1.25f));
                    } else {
                        percentageX = screenPos.x;
                    }

                    // Same remap vertically, for points above the zone's top: from bound.y, the
                    // band is stretched toward the top of the screen.
                    float percentageY = (screenPos.y - safeZoneBound.y) / (safeZoneMaxBound.y - safeZoneBound.y);
                    if (percentageY > 0) {
                        percentageY = Mathf.Lerp(safeZoneBound.y, 1, Mathf.Pow(percentageY, 1.25f));
                    } else {
                        percentageY = screenPos.y;
                    }
                    Vector2 offsetScreenPos = new Vector2(percentageX, percentageY);
                    offsetMousePos = Camera.main.ViewportToWorldPoint(offsetScreenPos);
                    // The upward part of the offset fades as the remapped y rises, and is gone at
                    // the top of the viewport.
                    if (percentageY > 0)
                        offsetMousePos += Vector3.up * Mathf.Lerp(mobileBuildOffset.y, 0, Mathf.Pow(percentageY, 1.25f));
                    // Keeps the pointer's original depth after the viewport round trip.
                    offsetMousePos.z = mousePos.z;
                }
                
                break;
            }
            case <= 0 when Application.isMobilePlatform:
                offsetMousePos = mousePos + mobileBuildOffset;
                break;
        }
        
        Vector3 gridPos = lm.SnapToGridPos(offsetMousePos);
        
        // First call after the id is set: spawn at the snapped cell with the 0.5 pivot shift, and
        // start both pivots there so no easing happens.
        if (!bm.newBuilding) {
            Vector3 bdGridPos = gridPos + Vector3.down * 0.5f;
            Transform building = gm.Spawn(PropManager.GetPropGO(bm.newBuildingId), bdGridPos);
            building.GetComponent<Building>().SetRotateSpace();
            bm.SetNewBuilding(building, false, true);
            bm.OnDragBuilding?.Invoke(building.GetComponent<Building>());
            placingPosPivot = bdGridPos;
            placingTargetPosPivot = bdGridPos;
        }

        if (!bm.newBuilding) return;
        // 检查当前位置是否可用
        var bd = bm.newBuilding.GetComponent<Building>();
        // Availability is checked at the building's current, possibly mid-easing, position on
        // every call, and drives its tint and callbacks.
        var bAvail = bm.IsAvailBuildPos(bd, bd.transform.position);
        bd.bAvailPos = bAvail;
        if (bAvail) {
            // 可用
            bm.SetBdColor(ref bm.newBuilding, Color.white);
            bd.OnDragToAvailPos?.Invoke();
        } else {
            // 不可用
            bm.SetBdColor(ref bm.newBuilding, Color.red);
            bd.OnDragToUnavailPos?.Invoke();
        }
        
        // Stops here if the eased-to cell is within 0.5 units (squared 0.25) of the newly snapped
        // cell, so jitter inside a cell does not restart easing.
        if ((placingTargetPosPivot - gridPos - Vector3.down * 0.5f).sqrMagnitude <= 0.25f)
            return;
        
        placingTargetPosPivot = gridPos + Vector3.down * 0.5f;
        // With a 30 fps target, the building jumps straight to the cell and syncs grid data
        // instead of easing.
        if (Application.targetFrameRate == 30) {
            MoveNewBdToGrid(bm.newBuilding.GetComponent<Building>());
            return;
        }

        // Each new target cell restarts the easing coroutine on the realtime segment, so the
        // easing does not depend on the game's time scale.
        Timing.KillCoroutines(newBdEasingCoroutine);
        newBdEasingCoroutine = Timing.RunCoroutine(EasingNewBdPos(), Segment.RealtimeUpdate);
    }

    private CoroutineHandle newBdEasingCoroutine;
    /// <summary>
    /// Moves the building toward placingTargetPosPivot for about 0.06 s, then calls MoveNewBdToGrid
    /// to land exactly and sync grid data. Speed is distance / 0.06, boosted by Lerp(1, 2, distance
    /// / 4): a 2-unit move runs at about 33 * 1.5 = 50 units/s. The coroutine stops early if the
    /// building is gone or inactive.
    /// </summary>
    private IEnumerator<float> EasingNewBdPos() {
        if (bm.newBuilding == null || !bm.newBuilding.gameObject.activeSelf) yield break;
        var bd = bm.newBuilding.GetComponent<Building>();
        
        float interval = 0.06f;
        float timestamp = Timing.LocalTime;
        float movingStep = (placingTargetPosPivot - bd.transform.position).magnitude / interval;
        while (Timing.LocalTime - timestamp <= interval) {
            if (bm.newBuilding == null || !bm.newBuilding.gameObject.activeSelf) yield break;
            float movingDistance = movingStep * Time.unscaledDeltaTime * Mathf.Lerp(1, 2, movingStep * interval / 4f);
            bd.transform.position = Vector3.MoveTowards(bd.transform.position, placingTargetPosPivot, movingDistance);
            //更新控制区域
            bm.OnDragBuilding?.Invoke(bd);
            yield return Timing.WaitForOneFrame;
        }

        if (bm.newBuilding == null || !bm.newBuilding.gameObject.activeSelf) yield break;
        MoveNewBdToGrid(bd);
    }
    
    /// <summary>
    /// Puts the building on the target cell and refreshes pathing graphs for both the old and the
    /// new footprint. The old one is the current bound shifted back to the previous pivot. It then
    /// reports the cell (pivot + 0.5 up) and records bPosAvail for CreateBuilding.
    /// </summary>
    public void MoveNewBdToGrid(Building bd)
    {
        bd.transform.position = placingTargetPosPivot;
        //同步网格数据
        Bounds orgBound = bd.GetBound();
        orgBound.center += -bd.transform.position + placingPosPivot;
        placingPosPivot = placingTargetPosPivot;
        bm.OnDragBuilding?.Invoke(bd);

        if (lm.BlockMoveLayer.Contains(bd.GetOrgBdLayer()) || bd.GetOrgBdLayer() == (int)ELayer.Land) {
            lm.UpdateGraphs(orgBound);
        }
        if (lm.BlockMoveLayer.Contains(bd.GetOrgBdLayer()) || bd.GetOrgBdLayer() == (int)ELayer.Land) {
            lm.UpdateGraphs(bd.GetBound());
        }
        bm.OnDragBuildingToNewGrid?.Invoke(bd, placingTargetPosPivot + Vector3.up * 0.5f);
        bPosAvail = bm.IsAvailBuildPos(bd, bd.transform.position);
    }
    
    /// <summary>
    /// Skill-circle version of MovingNewBd: it has no 0.5 pivot shift, and its safe zone is a band
    /// on the right edge centred vertically rather than a bottom corner.
    /// </summary>
    private void MovingSkillCircle(Vector3 mousePos) {
        if (!skillCircle) return;
        Vector3 offsetMousePos = mousePos;
        switch (gm.placingScaleMode.Value) {
            case > 0: {
                var screenSize = new Vector2(Screen.width / Screen.dpi, Screen.height / Screen.dpi);//以HX为基准的dp数
                Vector2 screenRatio = new Vector2(screenSize.x / 5.8f, screenSize.y / 2.8f);//与HX的比值
                screenRatio.x = Mathf.Clamp(Mathf.Pow(screenRatio.x, 0.5f), 0.67f, 1.2f);
                screenRatio.y = Mathf.Clamp(Mathf.Pow(screenRatio.y, 0.5f), 0.67f, 1.5f);
                Vector2 safeZoneBound = new Vector2();
                Vector2 safeZoneMaxBound = new Vector2();
                if (gm.placingScaleMode.Value == 1) {
                    safeZoneBound = new Vector2(0.44f / screenRatio.x, 0.54f / screenRatio.y);
                    safeZoneMaxBound = new Vector2(0.7f / screenRatio.x, 0.7f / screenRatio.y);
                } else if (gm.placingScaleMode.Value == 2) {
                    safeZoneBound = new Vector2(0.22f / screenRatio.x, 0.33f / screenRatio.y);
                    safeZoneMaxBound = new Vector2(0.4f / screenRatio.x, 0.55f / screenRatio.y);
                }

                Vector3 screenPos = Camera.main.WorldToViewportPoint(mousePos);
                // Vertical margin around the centred zone; in mode 1 with a ratio of 1, bound.y
                // 0.54 gives margins of 0.23, so the zone spans y 0.23 to 0.77.
                float safeZoneY = (1 - safeZoneBound.y) * 0.5f;
                if (screenPos.x > 1 - safeZoneBound.x && screenPos.y < 1 - safeZoneY && screenPos.y > safeZoneY) {
                    offsetMousePos = mousePos + mobileBuildOffset;
                }
                else {
                    //有一种可能，mousePos.x + mobileBuildOffset.x < safeZoneBound.x
                    float percentageX = (1 - safeZoneBound.x - screenPos.x) / (safeZoneMaxBound.x - safeZoneBound.x);
                    // Same horizontal squeeze as in MovingNewBd, using this method's bounds.
                    if (percentageX > 0) {
                        percentageX = Mathf.Lerp(1 - safeZoneBound.x, 0, Mathf.Pow(percentageX, 1.25f));
                    } else {
                        percentageX = screenPos.x;
                    }

                    float percentageY = screenPos.y;
                    if (screenPos.y > 1 - safeZoneY) {
                        // Above the zone, distance past the top edge (bound.y + margin equals 1 -
                        // margin) is taken over half the band and stretched toward y = 1. Below
                        // the zone, the same is done toward y = 0.
                        percentageY = (screenPos.y - safeZoneBound.y - safeZoneY) / ((safeZoneMaxBound.y - safeZoneBound.y) * 0.5f);
                        percentageY = Mathf.Lerp(safeZoneBound.y + safeZoneY, 1, Mathf.Pow(percentageY, 1.25f));
                    }
                    else if (screenPos.y < safeZoneY) {
                        percentageY = (safeZoneY - screenPos.y) / ((safeZoneMaxBound.y - safeZoneBound.y) * 0.5f);
                        percentageY = Mathf.Lerp(safeZoneY, 0, Mathf.Pow(percentageY, 1.25f));
                    }
                    Vector2 offsetScreenPos = new Vector2(percentageX, percentageY);
                    offsetMousePos = Camera.main.ViewportToWorldPoint(offsetScreenPos);
                    // Unlike building placement, the upward offset here fades linearly with the
                    // remapped y.
                    if (percentageY > 0)
                        offsetMousePos += Vector3.up * Mathf.Lerp(mobileBuildOffset.y, 0, percentageY);
                    offsetMousePos.z = mousePos.z;
                }
                
                break;
            }
            case <= 0 when Application.isMobilePlatform:
                offsetMousePos = mousePos + mobileBuildOffset;
                break;
        }

        Vector3 gridPos = lm.SnapToGridPos(offsetMousePos);

        // First call after SetupSkillCircle: place the circle directly and set both pivots to the
        // cell.
        if (initSkill) {
            initSkill = false;
            skillCircle.transform.position = gridPos;
            placingPosPivot =gridPos;
            placingTargetPosPivot = gridPos;
        }

        if ((placingTargetPosPivot - gridPos).sqrMagnitude <= 0.25f)
            return;
        
        placingTargetPosPivot = gridPos;
        // At 30 fps the circle jumps, and both pivots are updated at once before availability is
        // rechecked.
        if (Application.targetFrameRate == 30) {
            placingPosPivot = placingTargetPosPivot;
            skillCircle.transform.position = placingPosPivot;
            skillCircle.IsSkillAvail();
            return;
        }

        Timing.KillCoroutines(skillCircleEasingCoroutine);
        skillCircleEasingCoroutine = Timing.RunCoroutine(EasingSkillCirclePos(), Segment.RealtimeUpdate);
    }
    
    private CoroutineHandle skillCircleEasingCoroutine;
    /// <summary>
    /// Same 0.06 s easing as EasingNewBdPos, ending with an availability check; placingPosPivot is
    /// not updated here.
    /// </summary>
    private IEnumerator<float> EasingSkillCirclePos() {
        if (skillCircle == null || !skillCircle.gameObject.activeSelf) yield break;
        
        // 平滑点动效
        float interval = 0.06f;
        float timestamp = Timing.LocalTime;
        float movingStep = (placingTargetPosPivot - skillCircle.transform.position).magnitude / interval;
        while (Timing.LocalTime - timestamp <= interval) {
            if (skillCircle == null || !skillCircle.gameObject.activeSelf) yield break;
            float movingDistance = movingStep * Time.unscaledDeltaTime * Mathf.Lerp(1, 2, movingStep * interval / 4f);
            skillCircle.transform.position = Vector3.MoveTowards(skillCircle.transform.position, placingTargetPosPivot, movingDistance);
            yield return Timing.WaitForOneFrame;
        }

        if (skillCircle == null || !skillCircle.gameObject.activeSelf) yield break;
        skillCircle.IsSkillAvail();
    }

    private void MoveCameraByDragging(Gesture gesture) {
        //临时禁止
        BreakAutoMoveCam();

        // Camera drag needs an active look-around panel and a world down position for this finger.
        // A single finger is ignored while placing in non-click modes, unless placement is waiting
        // for confirmation.
        var panel = um.UILookAroundPanel;
        if (!panel || !panel.bActive || !worldMouseDownPos.ContainsKey((gesture.fingerIndex)) ||
            (bm.newBuilding && gesture.touchCount <= 1 && !gm.PlaceModeIsClick() && !bWaitConfirmBuild) ||
            (skillCircle && gesture.touchCount <= 1 && !gm.PlaceModeIsClick() && !bWaitConfirmBuild))
            return;
        
        cameraScrollVelocity = Vector2.zero;
        // World-space vector opposite to this frame's swipe; the panel moves by it, and its
        // negation over the frame time is stored as a velocity sample.
        Vector3 diffVec = Camera.main.ScreenToWorldPoint(Vector3.zero) - Camera.main.ScreenToWorldPoint((Vector3)gesture.swipeVector);
        // With two or more fingers, the first two swipes are averaged so a two-finger pan moves
        // the camera once.
        if (gestures.Count > 1) {
            Vector2 tgtSwipeVector = Vector2.zero;
            foreach (var g in gestures.Values.Take(2)) {
                tgtSwipeVector += g.swipeVector;
            }
            tgtSwipeVector *= 0.5f;
            diffVec = Camera.main.ScreenToWorldPoint(Vector3.zero) - Camera.main.ScreenToWorldPoint((Vector3)tgtSwipeVector);
        }
        DragCameraMoveVector.Add(-diffVec / Time.unscaledDeltaTime);
        if (DragCameraMoveVector.Count > momentumSamplesCount) {
            DragCameraMoveVector.RemoveAt(0);
        }
        
        var cameraTargetPos = panel.transform.position + diffVec;
        panel.SetMouseFollowerPos(cameraTargetPos, diffVec);

        // Pixel threshold for counting a drag: 4 px scaled by dpi/320 and by native over rendered
        // width. With dpi 480, native width 1440 and render width 1080, it is 4 * 1.5 * 1.33 = 8
        // px.
        float dragThreshold = 4f;//eds.DragThreshold 要除以的数
        if (Screen.dpi > 0) {
            float dpiScale = Screen.currentResolution.width / (float)Screen.width;//屏幕缩放的比例
            dragThreshold *= Screen.dpi / 320f * dpiScale;
        }
        bool isMouseMoved = (gesture.position - gesture.startPosition).sqrMagnitude > dragThreshold * dragThreshold;
        // Past the threshold, OnBeginDragCamera fires once per drag, plus OnDragCameraDuringBuild
        // when a building or skill is being placed.
        if (viewportMouseDownPos.ContainsKey(gesture.fingerIndex) && 
            isMouseMoved)
        {
            bMouseMoved = true;
            if(!isDragingCamera) {
                isDragingCamera = true;
                OnBeginDragCamera?.Invoke();
                if (bm.newBuilding != null && bm.newBuildingId != EPropId.none || skillCircle) {
                    OnDragCameraDuringBuild?.Invoke();
                }
            }
        }
    }
    
    private void OnApplicationFocus(bool focus) {
        // On any focus change, each tracked finger is reset and run through touch-up. The loop
        // runs backwards because touch-up removes entries, and the index check covers several
        // entries going at once.
        for (int i = gestures.Count - 1; i >= 0; --i) {
            if (i >= gestures.Count) continue;
            EasyTouch.ResetTouch(gestures.ElementAt(i).Key);
            EasyTouch_On_TouchUp(gestures.ElementAt(i).Value);
        }
    }

    private bool isDragingCamera;
    /// <summary>
    /// Handles every finger release in a fixed order: clear that finger's data, turn a camera drag
    /// into inertia, finish placement (which returns early), and only then treat the release as a
    /// tap on an interactable or a building.
    /// </summary>
    protected virtual void EasyTouch_On_TouchUp(Gesture gesture) {
        isDrag = false;
        
        // 字典清除数据
        gestures        .Remove(gesture.fingerIndex);
        // Clearing these keys first means an early return below still leaves no stale per-finger
        // data.
        gestureTime     .Remove(gesture.fingerIndex);
        longPressGestures.Remove(gesture.fingerIndex);
        startPickedUI   .Remove(gesture.fingerIndex);
        startPickedGo   .Remove(gesture.fingerIndex);
        if (dragListeners.ContainsKey(gesture.fingerIndex)) {
            dragScrollRects[gesture.fingerIndex].onValueChanged.RemoveListener(dragListeners[gesture.fingerIndex]);
            dragScrollRects.Remove(gesture.fingerIndex);
            dragListeners.Remove(gesture.fingerIndex);
        }
        
        // 检测当前注视位置
        Vector3 mousePos = gesture.GetTouchToWorldPoint(10000f);
        
        // 移动相机
        if (worldMouseDownPos.ContainsKey(gesture.fingerIndex)) {
            // 根据手指速度和时长计算惯性
            cameraScrollVelocity = GetVelocityFromMoveHistory();
            // The averaged sample velocity is clamped to autoScrollVelocityMax before FixedUpdate
            // starts decaying it.
            if (cameraScrollVelocity.sqrMagnitude >= autoScrollVelocityMax * autoScrollVelocityMax) {
                cameraScrollVelocity = cameraScrollVelocity.normalized * autoScrollVelocityMax;
            }

            // 清空滑动数据
            DragCameraMoveVector.Clear();
            // Start time for the damping ramp in FixedUpdate.
            timeRealDragStop = Time.realtimeSinceStartup;
            
            if (isDragingCamera) {
                isDragingCamera = false;
                OnEndDragCamera?.Invoke();
            }
            
            worldMouseDownPos.Remove(gesture.fingerIndex);
        }
        if (viewportMouseDownPos.ContainsKey(gesture.fingerIndex)) {
            viewportMouseDownPos.Remove(gesture.fingerIndex);
        }

        if (screenMouseDownPos.ContainsKey(gesture.fingerIndex)) {
            // 存在屏幕坐标记录，建造模式之类
            screenMouseDownPos.Remove(gesture.fingerIndex);
            // 建造舍弃
            bm.EndRemovingBuild();
            // In drag mode, a release over a build-panel card or the cancel button builds nothing.
            // Either way the skill and card drags end afterward, and EndDragCard cancels whatever
            // new building is still pending.
            if (gm.PlaceModeIsDrag()) {
                // 拖拽建造模式
                var pointerGo = gesture.GetCurrentFirstPickedUIElement(false);
                var bIsDragCard = pointerGo != null && pointerGo.GetComponentInParent<UIBuildPanel>() != null;
                var isCancelBuild = pointerGo && pointerGo.GetComponent<UICancelBuildBtn>();
                if (!bIsDragCard && !isCancelBuild) {
                    CreateBuilding(mousePos);
                    FireSkill();
                }
                
                EndDragSkill();
                EndDragCard();
            } else if (gm.PlaceModeIsDragClick() && bm.newBuilding) {
                // 拖拽点击建造模式
                // 新建物体tmpBuilding移动到可放置位置，后续就是当点击建造（包括关于是否可移动，具体的添加部分等）
                var bdInfo =  bm.newBuilding.GetComponent<Building>();
                // In drag-click mode, the release shows the control indicator, with rotation when
                // the card allows it. On a valid cell the building waits for a confirming click;
                // otherwise the card drag ends and the control is hidden.
                if (bm.newBuilding != null && bm.newBuilding.TryGetComponent<Building>(out var building) && building.inCard.IsRotatable()) {
                    bm.ShowControl(bdInfo, ControlIndicator.ShowMode.Building|ControlIndicator.ShowMode.Rotate);
                } else {
                    bm.ShowControl(bdInfo, ControlIndicator.ShowMode.Building);
                }
                if (bdInfo.bAvailPos) {
                    bWaitConfirmBuild = true;
                    bWantDragBuilding = false;
                } else {
                    bWaitConfirmBuild = false;
                    bWantDragBuilding = false;
                    EndDragCard();
                    bm.HideControl();
                }
            }
            
            return;
        }

        if (disableEasyTouch)
            return;

        // Dragged releases, active placement or removal, and touches that began on UI are not
        // taps.
        if (bMouseMoved || bm.newBuildingId != EPropId.none || skillCircle || bm.bRemovingBd || bTouchUI)
            return;

        if (bTouchControlUI)
            return;
        
        bool targetBuildingCanOpenUITouchUp = true;
        Action checkClickCallback = null;
        
        if (canInteract && interactableObj && interactableObj.CheckInteractable()) {
            // Finds the collider nearest the release point that has an Interactable, and prefers
            // one whose canInteract is true. It interacts only when that is the same object as
            // interactableObj; in drag-click mode the interaction is deferred into the control's
            // callback.
            var arr = EasyPhysics.OverlapBoxAll(mousePos, Vector2.one, 0f, InteractLayer);
            var checkClickInteract = arr
                ?.Where((t) => t != null)
                .OrderBy((obj) => Vector3.SqrMagnitude(mousePos - obj.transform.position))
                .FirstOrDefault((obj) => obj.GetComponent<Interactable>())
                ?.GetComponents<Interactable>()
                .OrderBy((t) => !t.canInteract)
                .FirstOrDefault();
            // The overlap result is handed back with Release and is not read after this.
            EasyPhysics.Release(arr);
            
            if (checkClickInteract == interactableObj) {
                if (gm.PlaceModeIsDragClick()) {
                    checkClickCallback = () => { this.Interact(checkClickInteract); };
                } else {
                    targetBuildingCanOpenUITouchUp = interactableObj.canCheckBond;
                    Interact(checkClickInteract);
                }
            }
        }
        // Cleared on every release that reaches this point, whether or not an interaction
        // happened.
        interactableObj = null;

        // Buildings under the release point: non-Land objects sort first, and the first that is a
        // building or an assembly item is taken.
        var arr2 = EasyPhysics.OverlapBoxAll(mousePos, Vector2.one, 0f, lm.PlacedBuildLayer);
        var touchUpTarget = arr2
            ?.Where((t) => t != null)
            .OrderBy((h) => h.gameObject.layer == (int)ELayer.Land)
            .FirstOrDefault((h) => {
                return h.TryGetComponent(out Building bd) && (PropManager.IsBuilding(bd.id) || PropManager.IsAssemblyItem(bd.id));
            });

        // An open panel with bIndie set stops the building control from opening.
        var indiePanel = UIManager.Instance.ActiveUIPanelList.Find((panel) => panel is UIPanel { bIndie: true });
        if (targetBuildingCanOpenUITouchUp && touchUpTarget != null && indiePanel == null) {
            bm.CheckBond(touchUpTarget.GetComponent<Building>());
            bm.ShowControl(touchUpTarget.GetComponent<Building>(), ControlIndicator.ShowMode.Checking, checkClickCallback);
            bm.SetControlPos(touchUpTarget.transform.position);
        }
        else {
            // With no building control to hold it, the deferred interaction runs at once.
            if (checkClickCallback != null)
                checkClickCallback();
            bm.CheckBond(null);
            bm.HideControl();
        }
        EasyPhysics.Release(arr2);
    }

    //释放放置中的技能
    public void FireSkill() {
        // If the circle is still easing toward a cell at least 2 units (squared 4) from the
        // settled pivot, it fires at the target; otherwise at the settled pivot. It fires only if
        // IsSkillAvail passes.
        if (!skillCircle) return;
        bool outNewGrid = (placingTargetPosPivot - placingPosPivot).sqrMagnitude >= 4f;
        skillCircle.transform.position = outNewGrid ? placingTargetPosPivot : placingPosPivot;
        if (!skillCircle.IsSkillAvail()) return;
        skillCircle.FireSkill();
    }

    //建造放置的物体
    public void CreateBuilding(Vector3? mousePos = null) {
        // Uses the same 2-unit rule as FireSkill and rechecks availability at the target in that
        // case; otherwise it relies on the bPosAvail recorded by MoveNewBdToGrid.
        if (bm.newBuildingId == EPropId.none || !bm.newBuilding) return;
        
        bool outNewGrid = (placingTargetPosPivot - placingPosPivot).sqrMagnitude >= 4f;
        if (outNewGrid) bPosAvail = bm.IsAvailBuildPos(bm.newBuilding.GetComponent<Building>(), placingTargetPosPivot);
        if (bPosAvail) {
            bm.newBuilding.position = outNewGrid ? placingTargetPosPivot : placingPosPivot;
            bm.ConfirmBuild(bm.newBuilding, bShowEffect: true);
            bPosAvail = false;
        }
        else {
            // 点击了建筑栏的区域
            bool cancelChecker = um.UIBuildPanel && um.UIBuildPanel.bActive && mousePos.HasValue &&
                                 UnityExtension.IsContainMouse(um.UIBuildPanel.rectTransform, mousePos.Value);
            // An invalid drop inside the build panel or an active card increments
            // cancelBuildOnPanelTimes; a null mousePos never counts.
            if (um.UIBuildPanel &&
                um.UIBuildPanel.content) {
                for (int i = 0; i < um.UIBuildPanel.content.childCount; i++) {
                    var card = um.UIBuildPanel.content.GetChild(i);
                    if (card.gameObject.activeSelf && mousePos.HasValue) {
                        cancelChecker = cancelChecker || card.GetComponent<RectTransform>().IsContainMouse(mousePos.Value);
                    }
                }
            }
            //新增UIBuildPanel.cancelBuildOnPanelTimes是因为买卡弹窗不在UIBuildPanel层级下，取消建造的逻辑要放在这
            if (cancelChecker) {
                UIBuildPanel.cancelBuildOnPanelTimes++;
            }
        }

        bPosAvail = false;
    }

    //结束拖拽卡牌
    public void EndDragCard() {
        // Any pending new building is cancelled, including one left over after CreateBuilding.
        if (bm.newBuildingId != EPropId.none) {
            bm.CancelBuild();
        }
        
        // 关闭卡牌拖拽模式
        if (draggingCard) {
            // Everything in this block runs only when a card drag was active, so repeated calls do
            // not reset the camera or call MultiplyTimeEffect again.
            draggingCard = false;

            if (!disableAutoCamMove) {
                AutoResetCamPos();
            }
            
            // 解锁暂停状态
            gm.MultiplyTimeEffect(1f);
        }
    }

    //结束拖拽技能
    public void EndDragSkill() {
        // The circle is despawned and cleared here, not in FireSkill.
        if (skillCircle) {
            gm.Despawn(skillCircle.transform, 0);
            skillCircle = null;
        }
        
        // 关闭技能拖拽模式
        if (SkillManager.draggingSkill) {
            SkillManager.draggingSkill = false;

            // 解锁暂停状态
            gm.MultiplyTimeEffect(1f);
        }
    }

    protected virtual void EasyTouch_On_SimpleTap(Gesture gesture) {
        // Only sets the flag; LateUpdate turns it into the one-frame bMouseClicked.
        mouseClickFlag = true;
    }

    protected virtual void EasyTouch_On_Pinch(Gesture gesture) {
        if (disableEasyTouch)
            return;
        BreakAutoZoomCam();
        // Spreading the fingers gives a positive deltaPinch, which lowers camZoom and zooms in.
        ZoomCamera(gesture.deltaPinch * 0.01f);
    }

    /// <summary>
    /// Target zoom moves 28% of the way from the operation zoom toward the current zoom: operation
    /// 8 and current 12 give 8 + 4 * 0.28 = 9.12. The previous zoom and panel position are saved
    /// first.
    /// </summary>
    public void AutoZoomIn() {
        Timing.KillCoroutines(_autoCamMove);
        float tgtZoom = _gridOprationZoom - (_gridOprationZoom -camZoom) * 0.28f;
        _zoomBeforePlacing = camZoom;
        _camPosBeforePlacing = um.UILookAroundPanel.transform.position;
        _autoCamMove = Timing.RunCoroutine(AutoMoveCam(tgtZoom, duration: 0.35f), Segment.RealtimeUpdate);
    }
    /// <summary>
    /// Returns to the saved zoom, but moves the panel only 20% of the way back: the target is 0.2 *
    /// saved + 0.8 * current, so saved (0,0) and current (10,0) give (8,0).
    /// </summary>
    public void AutoResetCamPos() {
        Timing.KillCoroutines(_autoCamMove);
        float tgtZoom = _zoomBeforePlacing;
        var dragBeginMovePos = (Vector2)um.UILookAroundPanel.transform.position;
        var tgtPosition = _camPosBeforePlacing - (_camPosBeforePlacing - dragBeginMovePos) * 0.8f;
        _autoCamMove = Timing.RunCoroutine(AutoMoveCam(tgtZoom, tgtPos: tgtPosition, duration: 0.8f, breakable: true), Segment.RealtimeUpdate);
    }
    public void RunCameraAutoMove(float tgtZoom, Vector3 tgtPos = default, float duration = 0.35f, bool breakable = true) {
        _autoCamMove = Timing.RunCoroutine(AutoMoveCam(tgtZoom, tgtPos , duration, breakable), Segment.RealtimeUpdate);
    }
    /// <summary>
    /// Changes zoom and panel position at constant rates for the given duration, with no final
    /// snap, so the end value can miss by up to a frame's step. A default tgtPos means no movement,
    /// so the world origin cannot be a target. When breakable, each break flag stops its own part.
    /// </summary>
    private IEnumerator<float> AutoMoveCam(float tgtZoom, Vector3 tgtPos = default, float duration = 0.35f, bool breakable = true) {
        _breakAutoMoveCam = false;
        _breakAutoZoomCam = false;
        float timestamp = Time.unscaledTime;
        float deltaZoom = (tgtZoom - camZoom) / duration;
        var deltaMove = tgtPos == default ? Vector3.zero : (tgtPos - um.UILookAroundPanel.transform.position) / duration;
        while(Time.unscaledTime - timestamp < duration) {
            if (!_breakAutoMoveCam && breakable || !breakable) {
                um.UILookAroundPanel.transform.position += deltaMove * Time.unscaledDeltaTime;
            }
            if (!_breakAutoZoomCam && breakable || !breakable) {
                ZoomCamera(-deltaZoom * Time.unscaledDeltaTime);
            }
            yield return Timing.WaitForOneFrame;
        }
    }

    private void BreakAutoMoveCam() {
        _breakAutoMoveCam = true;
    }
    private void BreakAutoZoomCam() {
        _breakAutoZoomCam = true;
    }
    
    protected void ZoomCamera(float deltaZoom) {
        // While a building, skill or removal is active in the drag or drag-click modes, only a
        // running auto camera move may zoom.
        if (bm.newBuildingId != EPropId.none || skillCircle || bm.bRemovingBd) {
            if (gm.PlaceModeIsDrag() || gm.PlaceModeIsDragClick()) {
                // 拖拽建造模式，缩放用于归位
                if (!_autoCamMove.IsRunning) return;
            }
        }

        interactableObj = null;
        // Positive deltaZoom lowers the orthographic size, which zooms in.
        camZoom -= deltaZoom;
        
        OnZoomCamera?.Invoke();
        
        // 最大缩放限制
        var bound = gm.VirtualCamMain.GetComponent<CinemachineConfiner>().m_BoundingShape2D.bounds;
        // The confiner's width caps the size, since half the visible width is size * aspect: a
        // 40-unit-wide shape at 16:9 allows 11.25. Because this is an if/else chain, only one cap
        // applies per call.
        if (camZoom > bound.size.x / 2f / Camera.main.aspect) {
            camZoom = bound.size.x / 2f / Camera.main.aspect;
        }
        // 特权内置最大大小
        else if (camZoom > camZoomMax + camOverzoomMargin) {
            camZoom = camZoomMax + camOverzoomMargin;
        }
        // 特权内置最小大小
        else if (camZoom < camZoomMin - camOverzoomMargin) {
            camZoom = camZoomMin - camOverzoomMargin;
        }

        UpdateDetailLayer();
    }

    [HideInInspector]
    public UnityAction<int> OnChangeDetailLayer; 
    [HideInInspector]
    public UnityAction OnZoomCamera;
    [HideInInspector]
    public UnityAction OnBeginDragCamera;
    [HideInInspector]
    public UnityAction OnEndDragCamera;
    [HideInInspector]
    public UnityAction OnDragCameraDuringBuild;

    /// <summary>
    /// detailLayer becomes the smallest index whose threshold is above camZoom, or Count if none
    /// is. With [8, 11], zoom 7 gives 0, zoom 9 gives 1 and zoom 12 gives 2. Listeners hear only
    /// real changes.
    /// </summary>
    private void UpdateDetailLayer() {
        int stash = detailLayer;
        detailLayer = detailLayerByZoom.Count;
        for (int i = detailLayerByZoom.Count - 1; i >= 0; i--) {
            if (camZoom < detailLayerByZoom[i]) {
                detailLayer = i;
            }
        }

        if (stash != detailLayer) {
            OnChangeDetailLayer?.Invoke(detailLayer);
        }
    }

    /// <summary>
    /// Mean of the stored velocity samples; with no samples it returns zero, so the release carries
    /// no inertia.
    /// </summary>
    protected Vector3 GetVelocityFromMoveHistory() {
        Vector3 totalMove = Vector3.zero;
        if (DragCameraMoveVector.Count > 0) {
            for (int i = 0; i < DragCameraMoveVector.Count; i++) {
                totalMove += DragCameraMoveVector[i];
            }

            totalMove /= DragCameraMoveVector.Count;//得到平均速度
        }
        return totalMove;
    }

    /// <summary>
    /// With no curve or no keys, damping is unscaled.
    /// </summary>
    protected float EvaluateAutoScrollDampCurve(float t) {
        if (autoScrollDampCurve == null || autoScrollDampCurve.length == 0) {
            return 1.0f;
        }
        return autoScrollDampCurve.Evaluate(t);
    }
    
    protected void FixedUpdate() {
        // 移动惯性
        if (cameraScrollVelocity.sqrMagnitude > 0.025f) {
            // Each physics step subtracts ramp * 300 * fixedDeltaTime * curve from the speed,
            // which is 6 units/s per 0.02 s step at full ramp and curve. If that would overshoot,
            // the velocity stops dead instead of reversing.
            float seniorDampF = Mathf.Clamp01((Time.realtimeSinceStartup - timeRealDragStop) * dampFactorTimeMultiplier);
            float t = cameraScrollVelocity.magnitude / autoScrollVelocityMax;
            var tgtVelocity = cameraScrollVelocity.normalized * (seniorDampF * autoScrollDamp * Time.fixedDeltaTime);
            tgtVelocity *= EvaluateAutoScrollDampCurve(1f - t);
            if (tgtVelocity.sqrMagnitude >= cameraScrollVelocity.sqrMagnitude) {
                cameraScrollVelocity = Vector2.zero;
            }
            else {
                cameraScrollVelocity -= tgtVelocity;
            }
        }
    }
    
    protected void Update() {
        // Wheel zoom works only while the cursor is inside the screen rectangle; one notch up
        // changes the size by 1 and stops any auto zoom.
        if (Input.mouseScrollDelta.y != 0 && Input.mousePosition.x > 0 && Input.mousePosition.y > 0 && Input.mousePosition.x < Screen.width && Input.mousePosition.y < Screen.height) {
            BreakAutoZoomCam();
            ZoomCamera(Input.mouseScrollDelta.y);
        }
    }

    protected void LateUpdate() {
        // The flag is moved into bMouseClicked here, after the frame's Update calls.
        if (mouseClickFlag) {
            bMouseClicked = true;
            mouseClickFlag = false;
            UpdateEx.NextFrameRun(() => { bMouseClicked = false; }, UpdateEx.UpdateType.Late, UpdateEx.TimeType.Unscaled);
        }

        var cameraMove = -cameraScrollVelocity * Time.unscaledDeltaTime;
        // Inertia and spring-back run only when no finger is dragging the camera, and spring-back
        // also needs fewer than two touches, so a pinch is never fought.
        if (worldMouseDownPos.Count <= 0) {
            if (EasyTouch.GetTouchCount() < 2) {
                // 相机缩放
                float outZoom = 0;
                // Overshoot beyond the range is pulled back by a fraction per frame: size 14 with
                // max 13 gives 1, and at 60 fps about 0.33 is removed, leaving 13.67.
                if (camZoom > camZoomMax) { // 缩放限制
                    outZoom = camZoom - camZoomMax;
                } else if (camZoom < camZoomMin) {
                    outZoom = camZoom - camZoomMin;
                }
                if (!Mathf.Approximately(outZoom, 0f)) {
                    float dstZoom = Mathf.Lerp(0, outZoom, zoomBackSpringFactor * Time.unscaledDeltaTime);
                    if (Mathf.Abs(dstZoom) > Mathf.Abs(outZoom)) {
                        dstZoom = outZoom;
                    }
                    camZoom -= dstZoom;
                }
            }
            // 相机位置
            if (um.UILookAroundPanel && um.UILookAroundPanel.bActive &&  cameraMove.sqrMagnitude > 0.025f) {
                // Inertia moves the panel only when this frame's step is above a small threshold
                // (squared length 0.025).
                um.UILookAroundPanel.SetMouseFollowerPos(um.UILookAroundPanel.transform.position + (Vector3)cameraMove);
            }
        }
    }

    public void Interact(Interactable newInteractObj = null) {
        //需求：关掉之前打开的Panel并打开新Panel；连续调用BeginInteract()和EndInteract()；

        if (lastInteractObj != null) {
            // The previous interaction always ends first, so calling with null just ends the
            // current one.
            Debug.Log(string.Format("lastInteractObj {0}", lastInteractObj.GetType()));
            lastInteractObj?.EndInteract();
            lastInteractObj = null;
        }
        // The new object begins only if it still passes CheckInteractable, and only then becomes
        // lastInteractObj.
        if (newInteractObj && newInteractObj.CheckInteractable()) {
            Debug.Log(string.Format("newInteractObj {0}", newInteractObj.GetType()));
            newInteractObj?.BeginInteract();
            lastInteractObj = newInteractObj;
        }

    }
    //点击建造放置的技能已经在生成时清空了
    public void SetupSkillCircle(PlayerSkillPlaceSkill skill) {
        // Spawned far above the play area; initSkill makes the first MovingSkillCircle call move
        // it onto the snapped cell.
        skillCircle = gm.Spawn(PropManager.GetPropGO(EPropId.pi_skillCircle), Vector3.up * 100000f).GetComponent<SkillCircle>();
        skillCircle.SetupSkill(skill);
        initSkill = true;
    }
    
    /// <summary>
    /// The stats below are still updated with the raw amount even when the total is clamped at
    /// zero.
    /// </summary>
    public void AddCoin(int amount, bool silently = false) {
        if (silently) {
            Coin.SetValueSilently(Coin.Value + amount);
        } else {
            Coin.Value += amount;
        }

        if (Coin.Value < 0) {
            if (silently) {
                Coin.SetValueSilently(0);
            }
            else {
                Coin.Value = 0;
            }
        }
        if (!gm) return;

        // 如果有雇佣兵卡牌，则刷新UI
        if (gm.SceneManager_TD && bm && bm.InHandCards != null && bm.InHandCards.Count > 0) {
            // A hand card of the same kind as the mercenary card makes the build panel refresh
            // after any coin change.
            if (bm?.InHandCards?.Find((c) => c != null && PropManager.IsSameKind(c.id, EPropId.pi_assemblyMercenary_i)) != null) {
                um?.UIBuildPanel?.RefreshPanel();
            }
        }
        if (!gm.SceneManager_TD) return;

        // Silent gains also count toward InitCoin, so they are left out of actual earnings.
        if (silently && amount > 0) 
            gm.SceneManager_TD.InitCoin.Value += amount;

        if (amount > 0) {
            gm.SceneManager_TD.TotalGetCoin.Value += amount;
        } else {
            gm.SceneManager_TD.TotalUseCoin.Value -= amount;
        }
        
        // Earned coin is total gained minus the initial amount, and spent coin is capped at
        // earned. For example, with InitCoin 100, TotalGetCoin 150 and TotalUseCoin 80,
        // ActualGetCoin is 50 and ActualUseCoin is min(80, 50) = 50.
        int outActualCoin = gm.SceneManager_TD.TotalGetCoin.Value - gm.SceneManager_TD.InitCoin.Value;
        gm.SceneManager_TD.ActualGetCoin.Value = outActualCoin;
        if (Mathf.Abs(gm.SceneManager_TD.TotalUseCoin.Value) > outActualCoin) {
            gm.SceneManager_TD.ActualUseCoin.Value = outActualCoin;
        } else {
            gm.SceneManager_TD.ActualUseCoin.Value = Mathf.Abs(gm.SceneManager_TD.TotalUseCoin.Value);
        }
    }

    public void CostCoin(int amount) {
        // Goes through AddCoin with the amount negated, so it clamps at zero and updates the spent
        // statistics before OnCostCoin fires.
        AddCoin(-amount);
        OnCostCoin?.Invoke(amount);
    }
}
