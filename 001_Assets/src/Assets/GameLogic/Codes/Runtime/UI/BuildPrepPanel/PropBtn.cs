/*
 * A button tied to one prop id that shows a panel of that prop's stats. In the default mode the
 * panel stays open only while the pointer is held still over the button for longer than
 * ShowDetailHoldTime. When bClickShow is set, a click toggles the panel instead, and a PassMask
 * closes it. OnPointerDown records a time and position that Update and OnPointerUp read, and
 * OnPointerUp and OnPointerExit clear them. GetComps must run, from Start or SetupBtn, before any
 * detail logic, because it resolves detailPanel, uiPanel and prop. Opening goes through
 * SetupDetailPanel, then activation, a layout rebuild and SetDetailPanelPos, in that order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PropBtn : Button
{
    /// <summary>
    /// Hashed once, so SweepLight can set the animator trigger without a string lookup on every
    /// call.
    /// </summary>
    private static readonly int Sweep = Animator.StringToHash("Sweep");
    /// <summary>
    /// GetComps passes this id to PropManager.GetProp, and the returned prop's Image becomes the
    /// sprite of btnImage.
    /// </summary>
    public EPropId id = EPropId.none;
    public List<Sprite> optImgList = new List<Sprite>();
    public List<Color> optColorList = new List<Color>();

    /// <summary>
    /// OnClicked invokes this with this button's transform, and Deactivate clears every subscriber.
    /// </summary>
    public UnityAction<Transform> OnClickEvent;

    public Image btnImage;
    /// <summary>
    /// GetComps fills this with the first VerticalLayoutGroup among the children, inactive ones
    /// included, and SetupDetailPanel fills its named children.
    /// </summary>
    protected Transform detailPanel;
    /// <summary>
    /// Seconds of hold before Update opens the panel. The same value is also the upper limit for a
    /// tap in OnPointerUp. For example, a press at 3.0 s opens the panel once unscaled time passes
    /// 3.2 s, and a release at 3.1 s counts as a tap.
    /// </summary>
    protected float ShowDetailHoldTime = 0.2f;
    protected Vector3 originDetailPos;
    /// <summary>
    /// Zero means no press is in progress, and Update only opens the panel while this is above
    /// zero.
    /// </summary>
    protected float pointerDownTime = 0;
    /// <summary>
    /// Stored in viewport units (0 to 1), so the squared threshold of 0.001 allows about 0.03 of
    /// the screen size of movement (the square root of 0.001 is about 0.0316).
    /// </summary>
    protected Vector3 mouseDownPos;
    public Prop prop;
    protected UIPanel uiPanel;
    /// <summary>
    /// Static events shared by every instance, raised only when a panel actually opens or closes.
    /// </summary>
    public static UnityAction OnOpenDetailPanel, OnCloseDetailPanel;

    private GameObject sweepLightVFX;
    public bool bClickShow;
    public bool dontControlColor;
    /// <summary>
    /// Found lazily from the parent Canvas on first use and cached in _passMask. Only click mode
    /// touches it.
    /// </summary>
    private PassMask passMask
    {
        get
        {
            if (!_passMask)
                _passMask = PassMask.GetPassMask(transform.GetComponentInParent<Canvas>());
            return _passMask;
        }
    }
    private PassMask _passMask;

    protected override void Start()
    {
        base.Start();
        GetComps();
    }

    protected override void Awake()
    {
        base.Awake();
        // In click mode this toggles the panel on each click. Hold mode ignores it and relies on
        // Update.
        onClick.AddListener(() =>
        {
            if (!bClickShow)
                return;
            ShowDetail(!detailPanel.gameObject.activeSelf);
        });
    }

    public virtual void Update()
    {
        // While the owning panel is missing or inactive, neither the button info nor the detail
        // panel is updated.
        if (!uiPanel || !uiPanel.bActive) return;
        RefreshBtnInfo();
        if (bClickShow)
            return;
        if (GameManager.Instance && detailPanel)
        {
            // The panel opens only when all of these hold: the press has lasted past the hold
            // time, a press is in progress, and the mouse has stayed near the press point. In
            // every other case an open panel is closed, so in hold mode it lives only while the
            // still hold lasts.
            if (Time.unscaledTime - pointerDownTime > ShowDetailHoldTime &&
           pointerDownTime > 0 &&
           uiPanel.bActive &&
           Vector3.SqrMagnitude(Camera.main.ScreenToViewportPoint(Input.mousePosition) - mouseDownPos) < 0.001f)
            {
                ShowDetail(true);
            }
            else if (detailPanel.gameObject.activeSelf)
            {
                ShowDetail(false);
            }


        }
    }

    /// <summary>
    /// forceActive is the target state, and calling with the current state does nothing. When
    /// opening, the layout is rebuilt before positioning so that sizeDelta reflects the new text
    /// that SetDetailPanelPos relies on.
    /// </summary>
    public void ShowDetail(bool forceActive)
    {
        if (!uiPanel || !uiPanel.bActive) return;
        if (detailPanel.gameObject.activeSelf == forceActive) return;

        if (forceActive)
        {
            // A false result, for example when there is no prop, leaves the panel closed and
            // raises no event.
            if (SetupDetailPanel())
            {
                SetDetailPanelActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(detailPanel.GetComponent<RectTransform>());
                SetDetailPanelPos();
                OnOpenDetailPanel?.Invoke();
            }
        }
        else
        {

            SetDetailPanelActive(false);
            OnCloseDetailPanel?.Invoke();
        }
    }

    /// <summary>
    /// While DetailController.instance exists and is enabled, requests to open are dropped, but
    /// closing still goes through. Subclasses override this method to skip that check.
    /// </summary>
    protected virtual void SetDetailPanelActive(bool bActive)
    {
        if (DetailController.instance != null && DetailController.instance.enabled && bActive)
        {
            return;
        }
        SetDetailPanelActiveInternal(bActive);
    }

    /// <summary>
    /// In click mode the pass mask is shown and hidden together with the panel. Its listeners are
    /// cleared on every call, so when open it holds exactly one listener, the one that closes this
    /// panel.
    /// </summary>
    protected void SetDetailPanelActiveInternal(bool bActive)
    {
        if (detailPanel)
        {
            detailPanel.gameObject.SetActive(bActive);
            if (bClickShow)
            {
                passMask.gameObject.SetActive(bActive);
                passMask.onClick.RemoveAllListeners();
                if (bActive)
                {
                    passMask.onClick.AddListener(() => { ShowDetail(false); });
                }

            }
        }
    }

    /// <summary>
    /// Returns early without a GameManager instance, leaving every reference unset. The panel,
    /// image and parent lookups only fill empty fields, so repeated calls keep them, while prop and
    /// sweepLightVFX are reassigned on every call.
    /// </summary>
    public virtual void GetComps()
    {
        if (!GameManager.Instance)
            return;
        if (!detailPanel)
            detailPanel = GetComponentInChildren<VerticalLayoutGroup>(true)?.transform;
        if (!btnImage && transform.childCount > 0)
            btnImage = transform.Find("btnImg")?.GetComponent<Image>();
        if (!uiPanel)
            uiPanel = GetComponentInParent<UIPanel>();

        prop = PropManager.GetProp(id);
        if (prop && btnImage)
        {
            btnImage.sprite = prop.Image;
        }

        sweepLightVFX = transform.Find("LightSweep")?.gameObject;
    }


    /// <summary>
    /// obj is not read here; subclasses read it. IsInteractable is called here for its side effect
    /// of tinting btnImage.
    /// </summary>
    public virtual void SetupBtn(object obj)
    {
        GetComps();
        IsInteractable();
    }

    /// <summary>
    /// Does nothing when the button has no LightSweep child.
    /// </summary>
    public void SweepLight()
    {
        if (!sweepLightVFX)
            return;
        sweepLightVFX.SetActive(true);
        if (sweepLightVFX.TryGetComponent<Animator>(out var animator))
        {
            animator.SetTrigger(Sweep);
        }
    }

    public virtual void RefreshBtnInfo()
    {
    }

    /// <summary>
    /// Stats come from the prop's HPComponent and AIController. For assembly items both components
    /// are taken from the prop under the first key of CraftBarrack.PropTimeNumDict, while the name
    /// and info still come from the prop itself.
    /// </summary>
    public virtual bool SetupDetailPanel()
    {
        if (!prop)
        {
            return false;
        }

        var hpc = prop.GetComponent<HPComponent>();
        var ai = prop.GetComponent<AIController>();
        if (PropManager.IsAssemblyItem(id))
        {
            hpc = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key).GetComponent<HPComponent>();
            ai = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key).GetComponent<AIController>();
        }
        // Each child is matched by name and switched on first. Top-level children with other names
        // stay active and untouched, but unknown rows inside "properties" are hidden.
        for (int i = 0; i < detailPanel.childCount; i++)
        {
            var child = detailPanel.GetChild(i);
            child.gameObject.SetActive(true);
            if (child.name == "name")
            {
                child.GetComponent<Text>().text = prop.GetTranslatedName();
            }
            else if (child.name == "info")
            {
                child.GetComponent<Text>().text = prop.GetTranslatedInfo();
            }
            else if (child.name == "properties")
            {
                for (var n = 0; n < child.childCount; n++)
                {
                    var valChild = child.GetChild(n);
                    valChild.gameObject.SetActive(true);
                    if (valChild.name == "hp")
                    {
                        // Each row has its own bar for being shown: hp needs more than 1, heal
                        // more than 0.5, atkSpd more than 0, dmg more than 0.5, and range at least
                        // 1.
                        if (hpc && hpc.ModedMaxHP > 1)
                            valChild.Find("val").GetComponent<Text>().text = hpc.ModedMaxHP.ToString();
                        else
                            valChild.gameObject.SetActive(false);
                    }
                    else if (valChild.name == "heal")
                    {
                        if (ai && ai.GetHeal() > 0.5f)
                            valChild.Find("val").GetComponent<Text>().text = ai.GetHeal().ToString();
                        else
                            valChild.gameObject.SetActive(false);
                    }
                    else if (valChild.name == "atkSpd")
                    {
                        if (ai && ai.ModedAtkSpd > 0)
                        {
                            // Values are rounded to one decimal. For example, ModedAtkSpd 1.234
                            // becomes round(12.34) / 10 = 1.2, and an Interval of 0.83 becomes
                            // 0.8, so the text reads "1.2(0.8s)".
                            var atkSpd = Mathf.Round(ai.ModedAtkSpd * 10f) / 10f;
                            valChild.Find("val").GetComponent<Text>().text =
                                $"{atkSpd}({Mathf.Round(ai.Interval * 10f) / 10f:0.#}s)";
                        }
                        else
                            valChild.gameObject.SetActive(false);
                    }
                    else if (valChild.name == "dmg")
                    {
                        if (ai && ai.ModedBaseAtk > 0.5f)
                            valChild.Find("val").GetComponent<Text>().text = ai.ModedBaseAtk.ToString();
                        else
                            valChild.gameObject.SetActive(false);
                    }
                    else if (valChild.name == "def")
                    {
                        // The row is shown when Armor plus armorOffset is nonzero, but the text
                        // shows Armor alone, rounded, followed by DmgResist as a percentage. For
                        // example, a DmgResist of 0.25 gives "(25%)".
                        if (hpc && hpc.Armor + hpc.armorOffset != 0)
                            valChild.Find("val").GetComponent<Text>().text = $"{Mathf.Round(hpc.Armor * 10f) / 10f}({hpc.DmgResist * 100f:0.#}%)";
                        else
                            valChild.gameObject.SetActive(false);
                    }
                    else if (valChild.name == "mdef")
                    {
                        // MDef is shown as a percentage, so 0.3 becomes "30%".
                        if (hpc && hpc.MDef > 0)
                            valChild.Find("val").GetComponent<Text>().text = $"{hpc.MDef * 100f:0.#}%";
                        else
                            valChild.gameObject.SetActive(false);
                    }
                    else if (valChild.name == "range")
                    {
                        if (ai && ai.GetRange() >= 1)
                            valChild.Find("val").GetComponent<Text>().text = ai.GetRange().ToString();
                        else
                            valChild.gameObject.SetActive(false);
                    }
                    else
                        valChild.gameObject.SetActive(false);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// First the panel's center is moved onto the button's center using a world-space offset. It is
    /// then pushed toward the half of the screen away from the button, vertically using a split at
    /// 65% of the viewport height. Finally it is clamped inside the camera's view.
    /// </summary>
    protected void SetDetailPanelPos()
    {
        if (!detailPanel)
            return;
        var cam = Camera.main;
        var dpRect = detailPanel.GetComponent<RectTransform>();

        var oriPos = GetComponent<RectTransform>().TransformPoint(GetComponent<RectTransform>().rect.center);
        var dpPos = dpRect.TransformPoint(dpRect.rect.center);
        detailPanel.position = oriPos + detailPanel.position - dpPos;

        var originalScreenPos = cam.WorldToViewportPoint(oriPos);
        if (originalScreenPos.x < 0.5f)
        {
            // The shift is half the panel's size plus 40 units. For example, a panel 300 wide
            // moves 190 to the right when the button is in the left half of the screen.
            dpRect.anchoredPosition += Vector2.right * (dpRect.sizeDelta.x * 0.5f + 40f);
        }
        else
        {
            dpRect.anchoredPosition -= Vector2.right * (dpRect.sizeDelta.x * 0.5f + 40f);
        }

        if (originalScreenPos.y < 0.65f)
        {
            dpRect.anchoredPosition += Vector2.up * (dpRect.sizeDelta.y * 0.5f + 40f);
        }
        else
        {
            dpRect.anchoredPosition -= Vector2.up * (dpRect.sizeDelta.y * 0.5f + 40f);
        }
        // GetWorldCorners returns the bottom-left corner at index 0 and the top-right corner at
        // index 2. Each edge that overflows the view is pushed back inside, and the right and top
        // corrections are applied after the left and bottom ones.
        Vector3[] corners = new Vector3[4];
        dpRect.GetWorldCorners(corners);
        Vector3 bl = corners[0];
        Vector3 tr = corners[2];
        Vector3 min = cam.ViewportToWorldPoint(Vector2.zero);
        Vector3 max = cam.ViewportToWorldPoint(Vector2.one);

        if (bl.x < min.x)
        {
            dpRect.position += Vector3.right * (min.x - bl.x);
        }

        if (bl.y < min.y)
        {
            dpRect.position += Vector3.up * (min.y - bl.y);
        }

        if (tr.x > max.x)
        {
            dpRect.position += Vector3.right * (max.x - tr.x);
        }

        if (tr.y > max.y)
        {
            dpRect.position += Vector3.up * (max.y - tr.y);
        }

        // Keeps the panel at the button's depth, so the clamping moves it only within the screen
        // plane.
        dpRect.position = new Vector3(dpRect.position.x, dpRect.position.y, oriPos.z);

    }

    /// <summary>
    /// Side effect: looks up btnImage if it is still missing, then tints it white or grey to match
    /// interactable unless dontControlColor is set.
    /// </summary>
    public override bool IsInteractable()
    {
        if (!btnImage && transform.childCount > 0)
            btnImage = transform.Find("btnImg")?.GetComponent<Image>();
        if (btnImage && !dontControlColor)
            btnImage.color = interactable ? Color.white : Color.grey;

        return base.IsInteractable();
    }

    /// <summary>
    /// The release is forwarded to the base Button and the press is cleared, so the hold can no
    /// longer open the panel and a later OnPointerUp cannot count as a tap.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        base.OnPointerUp(eventData);
        pointerDownTime = 0;
    }

    /// <summary>
    /// The timestamp and viewport position recorded here are what the hold check in Update and the
    /// tap check in OnPointerUp compare against.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        pointerDownTime = Time.unscaledTime;
        mouseDownPos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        // A tap means releasing within the hold time, near the press point and without dragging.
        // Interactable buttons then run OnClicked, and the others run OnClickedIgnoreInteractable.
        if (Time.unscaledTime - pointerDownTime < ShowDetailHoldTime &&
            Vector3.SqrMagnitude(Camera.main.ScreenToViewportPoint(Input.mousePosition) - mouseDownPos) < 0.001f &&
            !eventData.dragging)
        {
            if (interactable)
                OnClicked();
            else
                OnClickedIgnoreInteractable();
        }

        pointerDownTime = 0;
    }

    /// <summary>
    /// Cancels any pending hold, requests the panel closed and drops every OnClickEvent subscriber.
    /// </summary>
    public virtual void Deactivate()
    {
        pointerDownTime = 0;
        SetDetailPanelActive(false);
        OnClickEvent = null;
    }

    public virtual void OnClickedIgnoreInteractable()
    {
    }

    public virtual void OnClicked()
    {
        OnClickEvent?.Invoke(transform);
    }
}
