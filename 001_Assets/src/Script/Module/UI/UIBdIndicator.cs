/*
 * Canvas counterpart of RangeIndicator: it follows a dragged building between grid positions and
 * shows its range as RectTransform children sized in canvas units. Setup binds a Prop and its
 * drag-colour events, then stops unless showRange is true. Otherwise it moves to the prop's
 * GetBottomL position and sizes one range child or two crossed bars. OnDisable parks the indicator
 * off-screen, drops the Prop and removes the subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public class UIBdIndicator : MonoBehaviour {
    public Color availCol;
    public Color unavailCol;
    public Transform atkRange;
    public Transform atkRangeH;
    /// <summary>
    /// Set in Setup and cleared in OnDisable. OnDragToGrid compares its id with the dragged
    /// building's.
    /// </summary>
    private Prop prop;

    protected RectTransform atkRangeRT;
    protected RectTransform atkRangeHRT;

    void OnEnable() {
        BuildManager buildManager = BuildManager.Instance;
        buildManager.OnDragBuildingToNewGrid += OnDragToGrid;
    }

    public void Setup(Prop inProp, bool showRange = false) {
        prop = inProp;
        if (prop is Building) {
            Building building = prop as Building;
            building.OnDragToAvailPos += OnDragToAvailPos;
            building.OnDragToUnavailPos += OnDragToUnavailPos;
        }

        // 所有子节点进入对象池
        transform.DeactivateAllChild();
        // When showRange is false, no range is computed or sized, but the drag-colour
        // subscriptions above still apply.
        if (!showRange) {
            return;
        }

        if (!atkRangeRT) {
            atkRangeRT = transform.GetChild(0).GetComponent<RectTransform>();
        }

        if (!atkRangeHRT) {
            atkRangeHRT = transform.GetChild(1).GetComponent<RectTransform>();
        }

        if (prop is Building) {
            // Places the indicator immediately instead of waiting for the first grid change.
            OnDragToGrid(prop as Building, prop.transform.GetBottomL());
            if ((prop as Building).bEstablished) {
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
            offset = aiController.ModedSearchRangeCenter - (Vector2)aiController.GetSearchTargetCenter();
            excludeRange = aiController.ExcludeRange;
        } else if (craftBarrack) {
            searchRange = craftBarrack.GetSearchRange();
        } else if (prop.GetComponent<LandBuffBoard>()) {
            searchRange = Vector2.one * (2 * prop.GetComponent<LandBuffBoard>().range);
        }

        atkRangeHRT.gameObject.SetActive(aiController && aiController.bCrossRange);
        if (atkRangeHRT.gameObject.activeSelf) {
            SetupAtkRangeRT(atkRangeRT, new Vector2(1, searchRange.y), offset);
            SetupAtkRangeRT(atkRangeHRT, new Vector2(searchRange.x, 1), offset);
        } else {
            SetupAtkRangeRT(atkRangeRT, searchRange, offset, excludeRange);
        }
    }

    public void SetupAtkRangeRT(RectTransform rt, Vector2 searchRange, Vector3 offset, float excludeRange = 0) {
        if (searchRange.x <= 1 && searchRange.y <= 1 && Mathf.Abs(offset.x) <= 0 && Mathf.Abs(offset.y) <= 0) {
            return;
        }

        // Divides by the grandparent's world x scale so that world-unit sizes become canvas units.
        // With a scale of 0.01, a range of 3 becomes a sizeDelta of 300. Only the x scale is used,
        // for both axes.
        float scaleFactor = 1 / (transform.parent.parent.lossyScale.x);
        rt.sizeDelta = (searchRange * scaleFactor);
        // For a ring, the border width is the half-width minus excludeRange, in canvas units.
        // Width 6 with excludeRange 1 gives (3 - 1) times scaleFactor.
        if (excludeRange > 0) {
            rt.GetComponentInChildren<ProceduralImage>().BorderWidth = ((searchRange.x * 0.5f) - excludeRange) * scaleFactor;
        }

        // Unlike the world-space version, the child is shown for any kind of prop.
        rt.gameObject.SetActive(true);
        rt.anchoredPosition = offset * scaleFactor;
    }

    void OnDisable() {
        // 对象池原理
        transform.position = new Vector3(10000, 10000);
        if (prop is Building) {
            Building building = prop as Building;
            building.OnDragToAvailPos -= OnDragToAvailPos;
            building.OnDragToUnavailPos -= OnDragToUnavailPos;
        }

        if (prop && prop.GetComponent<NPC>()) {
            prop.GetComponent<NPC>().bShowSlider = false;
        }

        prop = null;

        BuildManager buildManager = BuildManager.Instance;
        buildManager.OnDragBuildingToNewGrid -= OnDragToGrid;
    }

    private void OnDragToGrid(Building buildComp, Vector3 pos) {
        // Only the building whose id matches this prop moves the indicator to the reported
        // position.
        if (prop && buildComp && buildComp.id == prop.id) {
            transform.position = pos;
        }
    }

    private void OnDragToAvailPos() {
        foreach (Image sr in atkRange.GetComponentsInChildren<Image>()) {
            sr.color = availCol;
        }

        // The horizontal bar is recoloured only when cross mode has turned it on.
        if (atkRangeH.gameObject.activeSelf) {
            foreach (Image sr in atkRangeH.GetComponentsInChildren<Image>()) {
                sr.color = availCol;
            }
        }
    }

    private void OnDragToUnavailPos() {
        foreach (Image sr in atkRange.GetComponentsInChildren<Image>()) {
            sr.color = unavailCol;
        }

        if (atkRangeH.gameObject.activeSelf) {
            foreach (Image sr in atkRangeH.GetComponentsInChildren<Image>()) {
                sr.color = unavailCol;
            }
        }
    }
}
