/*
 * Shows a prop's attack or effect range in world space as scaled sprite children, and recolours
 * them while a building is dragged. Setup binds a Prop and its drag events, takes the range size
 * from an AIController, CraftBarrack or LandBuffBoard, and sizes either one range child or two
 * thin crossed bars. SetupAtkRangeRT also writes the building's occupied grid cells into the
 * material's excludeGrid properties. OnDisable parks the object off-screen, drops the Prop and
 * removes the subscriptions made in Setup and OnEnable.
 */
using UnityEngine;

public class RangeIndicator : MonoBehaviour {
    public Color availCol;
    public Color unavailCol;
    public Transform atkRange;
    public Transform atkRangeH;
    /// <summary>
    /// Set by Setup and cleared in OnDisable. OnDrag compares its id with the dragged building's.
    /// </summary>
    [HideInInspector] public Prop prop;

    private static readonly int InnerBorder = Shader.PropertyToID("_InnerBorder");
    private static readonly int ExcludeGridCount = Shader.PropertyToID("excludeGridCount");
    private static readonly int ExcludeGrid = Shader.PropertyToID("excludeGrid");

    /// <summary>
    /// First child, looked up on the first Setup and reused on later Setups of the same instance.
    /// </summary>
    protected Transform atkRangeRT;

    protected Transform atkRangeHRT;

    void Start() {
        // Subscribed in Start rather than OnEnable, so the handler stays registered while the
        // indicator is disabled and is removed only in OnDestroy.
        UIPanel.OnActivateIndiePanel += HideSelf;
    }

    void OnDestroy() {
        UIPanel.OnActivateIndiePanel -= HideSelf;
    }

    void OnEnable() {
        BuildManager buildManager = BuildManager.Instance;
        buildManager.OnDragBuilding += OnDrag;
    }

    public void Setup(Prop inProp) {
        prop = inProp;
        if (prop is Building building) {
            building.OnDragToAvailPos += OnDragToAvailPos;
            building.OnDragToUnavailPos += OnDragToUnavailPos;
        }

        // 所有子节点进入对象池
        transform.DeactivateAllChild();
        if (!atkRangeRT) {
            atkRangeRT = transform.GetChild(0);
        }

        if (!atkRangeHRT) {
            atkRangeHRT = transform.GetChild(1);
        }

        // Moves the indicator over the building straight away instead of waiting for a drag event.
        // An established building also starts in the available colour.
        if (prop is Building b) {
            OnDrag(b);
            if (b.bEstablished) {
                OnDragToAvailPos();
            }
        }

        Vector2 searchRange = Vector2.zero;
        float excludeRange = 0;
        Vector3 offset = Vector3.zero;
        AIController aiController = prop.GetComponent<AIController>();
        CraftBarrack craftBarrack = prop.GetComponent<CraftBarrack>();
        if (aiController && aiController.ModedAtkRange.magnitude > 0) {
            // 优先使用AIController带偏移的范围
            searchRange = aiController.GetSearchBound().size;
            // Offset of the search centre from the target centre, which shifts the range child
            // when the search area is not centred on the prop.
            offset = aiController.ModedSearchRangeCenter - (Vector2)aiController.GetSearchTargetCenter();
            excludeRange = aiController.ExcludeRange;
        } else if (craftBarrack) {
            searchRange = craftBarrack.GetSearchRange();
        } else if (prop.GetComponent<LandBuffBoard>()) {
            // The range is doubled to give the full square, so range 2 gives a 4 by 4 area.
            searchRange = Vector2.one * (2 * prop.GetComponent<LandBuffBoard>().range);
        }

        // Cross mode replaces the single area with a one-cell-wide vertical bar of the search
        // height and a one-cell-high horizontal bar of the search width, both sharing the offset.
        // excludeRange is passed only in the single-area case.
        atkRangeHRT.gameObject.SetActive(aiController && aiController.bCrossRange);
        if (atkRangeHRT.gameObject.activeSelf) {
            SetupAtkRangeRT(atkRangeRT, new Vector2(1, searchRange.y), offset);
            SetupAtkRangeRT(atkRangeHRT, new Vector2(searchRange.x, 1), offset);
        } else {
            SetupAtkRangeRT(atkRangeRT, searchRange, offset, excludeRange);
        }
    }

    public void SetupAtkRangeRT(Transform rt, Vector2 searchRange, Vector3 offset, float excludeRange = 0) {
        // A size of one cell or less on both axes with no offset returns early, so rt keeps its
        // previous scale and state. A 1 by 5 cross bar still passes, because y exceeds 1.
        if (searchRange.x <= 1 && searchRange.y <= 1 && Mathf.Abs(offset.x) <= 0 && Mathf.Abs(offset.y) <= 0) {
            return;
        }

        rt.localScale = searchRange;
        // Renderer.material returns this renderer's own material instance, so these property
        // writes affect only this indicator.
        Material matComp = rt.GetComponentInChildren<SpriteRenderer>(true).material;
        matComp.SetFloat(InnerBorder, excludeRange);
        var excludeGridsModel = new Vector4[10];
        var gridCount = 0;
        if (prop.TryGetComponent(out Building building)) {
            foreach (var pos in building.GetGridsPosition()) {
                // Each cell is stored relative to the building position minus the offset, which
                // places it in the range child's frame. gridCount tells the material how many of
                // the ten slots are filled.
                excludeGridsModel[gridCount] = (Vector3)pos - building.transform.position - offset;
                gridCount++;
            }
        }

        matComp.SetInt(ExcludeGridCount, gridCount);
        matComp.SetVectorArray(ExcludeGrid, excludeGridsModel);
        // The child is shown only when the prop has a Building; for any other prop it stays hidden
        // even after being scaled.
        rt.gameObject.SetActive(building != null);

        rt.localPosition = offset;
    }

    void OnDisable() {
        // 对象池原理
        transform.position = new Vector3(10000, 10000);
        if (prop is Building building) {
            building.OnDragToAvailPos -= OnDragToAvailPos;
            building.OnDragToUnavailPos -= OnDragToUnavailPos;
        }

        if (prop && prop.GetComponent<NPC>()) {
            prop.GetComponent<NPC>().bShowSlider = false;
        }

        prop = null;

        BuildManager buildManager = BuildManager.Instance;
        buildManager.OnDragBuilding -= OnDrag;
    }

    private void HideSelf() {
        gameObject.SetActive(false);
    }

    private void OnDrag(Building buildComp) {
        // This event fires for any dragged building. Only the one whose id matches this prop moves
        // the indicator, placing it half a unit above the building.
        if (prop && buildComp && buildComp.id == prop.id) {
            transform.position = buildComp.transform.position + Vector3.up * 0.5f;
            atkRange.GetComponent<Renderer>().enabled = true;
            atkRangeH.GetComponent<Renderer>().enabled = true;
        }
    }

    private void OnDragToAvailPos() {
        foreach (SpriteRenderer sr in atkRange.GetComponentsInChildren<SpriteRenderer>()) {
            sr.color = availCol;
        }

        // The horizontal bar is recoloured only when cross mode has turned it on.
        if (atkRangeH.gameObject.activeSelf) {
            foreach (SpriteRenderer sr in atkRangeH.GetComponentsInChildren<SpriteRenderer>()) {
                sr.color = availCol;
            }
        }
    }

    private void OnDragToUnavailPos() {
        foreach (SpriteRenderer sr in atkRange.GetComponentsInChildren<SpriteRenderer>()) {
            sr.color = unavailCol;
        }

        if (atkRangeH.gameObject.activeSelf) {
            foreach (SpriteRenderer sr in atkRangeH.GetComponentsInChildren<SpriteRenderer>()) {
                sr.color = unavailCol;
            }
        }
    }
}
