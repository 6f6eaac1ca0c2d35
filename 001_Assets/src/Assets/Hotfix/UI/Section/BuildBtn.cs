/*
 * Build card button in a scrollable build panel. SetupBtn takes an FCardInfo and shows its price,
 * rarity frame, placement space sprite, team skin animation and bound buff icons; RotateProp
 * rewrites the card's id, direction or space and reruns SetupBtn. Drags whose pointer stays at or
 * below the button's top go to the panel's ScrollRect, while drags above it, or clicks in click
 * place mode, start placement through BuildManager. Selection enlarges the button and gives it its
 * own sorting Canvas; BeDeselect and Deactivate remove it again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Spine.Unity;
using Spine;
using Unity.Mathematics;
using DG.Tweening;

public class BuildBtn : PropBtn, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    Text textNum;
    int price;
    Transform buffContainer;
    Text remainText;
    Transform space;
    Transform improve;
    Transform rotateBtn;
    [HideInInspector]
    public FCardInfo inCard;
    [HideInInspector]
    public FCardTypeInfo inCardTypeInfo;

    SkeletonGraphic skeleGraph;
    /// <summary>
    /// True between BeSelect and BeDeselect; SetupBtn reapplies whichever state it holds.
    /// </summary>
    bool isSelecting = false;

    /// <summary>
    /// Static, so one subscriber list is shared by all build buttons; raised on every rotation and
    /// every coin hint.
    /// </summary>
    public static UnityEngine.Events.UnityAction OnClickRotatableBtn;
    public static UnityEngine.Events.UnityAction OnHintNotEnoughCoin;

    protected ScrollRect scrollRect;
    /// <summary>
    /// Holds PlayNotEnoughCoinHint to at most one run per 0.5 second window.
    /// </summary>
    protected bool bPlayingNoCoinHint = false;
    /// <summary>
    /// Screen-space y of the image's top edge, taken on enable and compared with the pointer in
    /// OnDrag.
    /// </summary>
    private float btnUpperPosition;

    protected override void OnEnable()
    {
        base.OnEnable();
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so v[1] is the
        // top-left corner. Without a UI camera the previous value is kept.
        Vector3[] v = new Vector3[4];
        image.rectTransform.GetWorldCorners(v);
        if (UICamera.thisCamera != null)
        {
            btnUpperPosition = UICamera.thisCamera.WorldToScreenPoint(v[1]).y;
        }
    }

    public override void GetComps()
    {
        base.GetComps();
        if (!textNum)
            textNum = transform.Find("cost").GetComponentInChildren<Text>();
        if (!buffContainer)
            buffContainer = transform.FindDeepChild("buff");
        if (!remainText)
            remainText = transform.FindDeepChild("remain").GetComponent<Text>();
        if (!space)
            space = transform.FindDeepChild("space");
        if (!improve)
            improve = transform.FindDeepChild("improve");
        if (!skeleGraph)
            skeleGraph = transform.FindDeepChild("skeleImg").GetComponent<SkeletonGraphic>();
        if (!rotateBtn)
            rotateBtn = transform.FindDeepChild("rotateBtn");
    }

    /// <summary>
    /// Checks run in order: drag disabled, panel inactive, no ScrollRect, skill drag, pointer still
    /// over the list, then build or hint.
    /// </summary>
    public virtual void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (PlayerController.Instance.disableDragCard)
            return;

        if (uiPanel == null || !uiPanel.bActive)
            return;
        if (scrollRect == null)
        {
            scrollRect = uiPanel.GetComponent<ScrollRect>();
            if (scrollRect == null)
                return;
        }

        if (SkillManager.draggingSkill)
        {
            // Clearing pointerDrag stops this button from receiving the rest of the drag while a
            // skill is being dragged.
            eventData.pointerDrag = null;
            return;
        }

        if (eventData.position.y <= btnUpperPosition)
        {
            scrollRect.OnDrag(eventData);
            return;
        }

        // Dragging out above the card starts a build only when affordable and no other building is
        // pending; an unaffordable card shows the coin hint instead.
        if (interactable && BuildManager.Instance.newBuildingId == EPropId.none)
            BeginBuild();
        else if (!interactable && !bPlayingNoCoinHint)
            PlayNotEnoughCoinHint();
    }

    public virtual void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (uiPanel == null || !uiPanel.bActive)
            return;
        if (scrollRect == null)
        {
            scrollRect = uiPanel.GetComponent<ScrollRect>();
            if (scrollRect == null)
                return;
        }
        // Begin and end are always forwarded, so the ScrollRect sees the whole gesture even when
        // OnDrag turns it into a build.
        scrollRect.OnBeginDrag(eventData);
    }

    public virtual void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (uiPanel == null || !uiPanel.bActive)
            return;
        if (scrollRect == null)
        {
            scrollRect = uiPanel.GetComponent<ScrollRect>();
            if (scrollRect == null)
                return;
        }
        scrollRect.OnEndDrag(eventData);
    }

    public override void OnClicked()
    {
        base.OnClicked();

        // A pending building blocks further clicks.
        if (BuildManager.Instance.newBuildingId != EPropId.none)
            return;

        if (GameManager.Instance.PlaceModeIsClick())
        {
            BeginBuild();
            return;
        }
        // The first click selects; the rotate check below runs in the same click, so a rotatable
        // card also rotates on it.
        if (!isSelecting)
            BeSelect();

        if (rotateBtn && rotateBtn.gameObject.activeSelf)
        {
            RotateProp();
        }
    }

    void BeginBuild()
    {
        BuildManager manager = BuildManager.Instance;
        // The ScrollRect is off until the next frame, so it does not act on the pointer events
        // that started the build.
        uiPanel.GetComponent<ScrollRect>().enabled = false;
        UpdateEx.NextFrameRun(() => { uiPanel.GetComponent<ScrollRect>().enabled = true; });

        btnImage.gameObject.SetActive(false);
        space.gameObject.SetActive(false);
        skeleGraph.gameObject.SetActive(false);
        // Subtracts per channel: white (1,1,1,1) becomes (0.5,0.6,0.7,1). SetupBtn sets it back to
        // white.
        image.color = image.color - new Color(0.5f, 0.4f, 0.3f, 0);

        manager.BeginBuild(id, transform.GetSiblingIndex());

        // Only the first build of a drag session marks draggingCard, records its start time, zooms
        // in unless auto camera move is off, and multiplies the time effect by 0.1.
        if (!PlayerController.draggingCard)
        {
            PlayerController.draggingCard = true;
            if (!PlayerController.Instance.disableAutoCamMove)
                PlayerController.Instance.AutoZoomIn();
            PlayerController.draggingCardBeginTimestamp = Time.unscaledTime;
            GameManager.Instance.MultiplyTimeEffect(0.1f);
        }

        // 点击时显示放置物体
        if (GameManager.Instance.PlaceModeIsClick())
        {
            if (!manager.newBuilding)
            {
                // In click mode the new building spawns at the grid position snapped from the main
                // camera, shifted half a unit down, and both placing pivots start there.
                Vector3 playerPos = LandManager.Instance.SnapToGridPos(Camera.main.transform.position) + (Vector3.down * 0.5f);

                Transform newBuilding = GameManager.Instance.Spawn(PropManager.GetPropGO(manager.newBuildingId), playerPos);
                newBuilding.GetComponent<Building>().SetRotateSpace();

                manager.SetNewBuilding(newBuilding, false, true);
                manager.OnDragBuilding?.Invoke(newBuilding.GetComponent<Building>());
                PlayerController.Instance.placingPosPivot = playerPos;
                PlayerController.Instance.placingTargetPosPivot = playerPos;
                PlayerController.Instance.MoveNewBdToGrid(newBuilding.GetComponent<Building>());
            }

            UIManager.Instance.UIPlacingControlPanel.SetActive(true);
        }
    }

    public override void OnClickedIgnoreInteractable()
    {
        base.OnClickedIgnoreInteractable();
        if (rotateBtn && rotateBtn.gameObject.activeSelf)
        {
            // Unaffordable cards can still be rotated in the drag modes.
            if (GameManager.Instance.PlaceModeIsDrag() || GameManager.Instance.PlaceModeIsDragClick())
                RotateProp();
        }
        if (GameManager.Instance.PlaceModeIsClick() && !bPlayingNoCoinHint)
            PlayNotEnoughCoinHint();
    }

    void PlayNotEnoughCoinHint()
    {
        float interval = 0.5f;
        Color orgColor = textNum.color;
        // The price text turns red over 0.25 s and back over 0.25 s; the flag clears after the
        // full 0.5 s.
        textNum.DOColor(Color.red, interval * 0.5f).OnComplete(() => { textNum.DOColor(orgColor, interval * 0.5f); });
        UpdateEx.DelayRun(interval, () => { bPlayingNoCoinHint = false; });
        (uiPanel as UIBuildPanel).coinText.NotEnoughCoinHint();
        OnHintNotEnoughCoin?.Invoke();
        bPlayingNoCoinHint = true;
    }

    /// <summary>
    /// Target length of the skeleton preview's longer side: bounds of 120 by 80 give scale 60/120 =
    /// 0.5.
    /// </summary>
    float desireImgSize = 60f;
    public override void SetupBtn(object obj)
    {
        if(obj is FCardInfo)
            inCard = obj as FCardInfo;
        // Non-card objects reuse the stored inCard; with none stored the setup is skipped.
        if (inCard == null)
            return;
        
        id = inCard.id;
        // Can leave inCardTypeInfo null, which skips the buff icons below.
        BuildManager.Instance.GetCardTypeInfo(inCard.id, out inCardTypeInfo);
        base.SetupBtn(obj);

        Building building = prop.GetComponent<Building>();
        price = inCard.GetCardPrice();
        // A negative price is shown as a gain: -5 shows "+5".
        textNum.text = price >= 0 ? price.ToString() : "+" + (-price).ToString();

        rotateBtn?.gameObject.SetActive(inCard.IsRotatable());

        if (GameManager.Instance)
        {
            int rarity = PropManager.GetRarity(id);

            // Rarity indexes optImgList directly.
            image.sprite = optImgList[rarity];
            remainText.gameObject.SetActive(false);

            // 空间
            if (inCard.space == ESpace.none && building != null)
                inCard.space = building.space;
            if (inCard.space != ESpace.none && BuildManager.Instance.SpaceSpriteDict.TryGetValue(inCard.space, out Sprite spaceSprite))
            {
                space.GetComponent<Image>().sprite = spaceSprite;
                // Sized at the sprite's size divided by 1.3, e.g. 130 by 65 becomes 100 by 50.
                space.GetComponent<RectTransform>().sizeDelta = space.GetComponent<Image>().sprite.rect.size / 1.3f;
            }
        }

        ETeamId teamId = TeamManager.Instance.GetTeamByCard(id);
        if (teamId != ETeamId.none && TeamManager.Instance.TeamPresetDict.ContainsKey(teamId))
        {
            TeamManager.FTeamInfo teamInfo;
            // Falls back to skin "i" when the team has a preset but no team info entry.
            string curSkin = TeamManager.Instance.TeamInfoDict.TryGetValue(teamId, out teamInfo) ? teamInfo.currentSkin : "i";
            SetSkin(curSkin);
        }
        else
        {
            skeleGraph.gameObject.SetActive(false);
            btnImage.gameObject.SetActive(true);
        }

        image.color = Color.white;

        if (inCardTypeInfo != null)
        {
            buffContainer.DeactivateAllChild();


            // Counts each buff id, e.g. [A, A, B] gives A→2 and B→1.
            Dictionary<EBuffId, int> boundBuffs = new Dictionary<EBuffId, int>();
            for (int i = 0; i < inCardTypeInfo.buffInfos.Count; ++i)
            {
                boundBuffs.AddOrDiscard(inCardTypeInfo.buffInfos[i].id, 0);
                boundBuffs[inCardTypeInfo.buffInfos[i].id]++;
            }

            // Slots are filled in order only for buffs that have an icon, stopping when the
            // container runs out of children.
            int actIdx = 0;
            foreach (var kv in boundBuffs)
            {
                if (buffContainer.childCount <= actIdx)
                    break;
                if (BuffManager.Instance.GetBuffById(kv.Key).icon)
                {
                    buffContainer.GetChild(actIdx).GetComponent<Image>().sprite = BuffManager.Instance.GetBuffById(kv.Key).icon;
                    buffContainer.GetChild(actIdx).GetComponentInChildren<Text>(true).text = kv.Value.ToString();
                    // Child 0 holds the count badge, shown only for a count above 1.
                    buffContainer.GetChild(actIdx).GetChild(0).gameObject.SetActive(kv.Value > 1);

                    buffContainer.GetChild(actIdx).gameObject.SetActive(true);
                    actIdx++;
                }
            }
        }

        // Reapplied so the image layout matches the new card.
        if (isSelecting)
            BeSelect();
        else
            BeDeselect();

    }

    public void SetSkin(string name = "")
    {
        btnImage.gameObject.SetActive(false);
        skeleGraph.gameObject.SetActive(true);

        // Uses the prop's own Spine asset and looping animation, or for a CraftBarrack the asset
        // of the first prop in its PropTimeNumDict.
        if (prop.skeleAnim)
        {
            skeleGraph.skeletonDataAsset = prop.skeleAnim.skeletonDataAsset;
            skeleGraph.startingAnimation = prop.skeleAnim.AnimationName;
            skeleGraph.startingLoop = true;
        }
        // 特例专用
        else if (prop.GetComponent<CraftBarrack>())
        {
            Prop newProp = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key);

            skeleGraph.skeletonDataAsset = newProp.skeleAnim.skeletonDataAsset;
        }

        skeleGraph.initialSkinName = name;
        skeleGraph.Clear();
        skeleGraph.Initialize(true);
        // Stays disabled until the next frame, when it is re-enabled, matched to its bounds and
        // scaled to desireImgSize. Unscaled time keeps this running while game time is slowed.
        skeleGraph.enabled = false;

        UpdateEx.NextFrameRun(() =>
        {
            skeleGraph.enabled = true;
            skeleGraph.MatchRectTransformWithBounds();
            float scale = skeleGraph.rectTransform.sizeDelta.x > skeleGraph.rectTransform.sizeDelta.y ?
                desireImgSize / skeleGraph.rectTransform.sizeDelta.x : desireImgSize / skeleGraph.rectTransform.sizeDelta.y;
            skeleGraph.Skeleton.SetLocalScale(Vector3.one * scale);
        }, timeType: UpdateEx.TimeType.Unscaled);
    }

    public override void RefreshBtnInfo()
    {
        base.RefreshBtnInfo();
        if (isSelecting)
        {
            // Selection is dropped once the EventSystem selects any other object.
            if (EventSystem.current?.currentSelectedGameObject != gameObject)
                BeDeselect();
        }
        // If PlayerController.Instance is null the lifted comparison is false, so the button stays
        // interactable.
        interactable = !(PlayerController.Instance?.Coin.Value < price);
    }

    void BeSelect()
    {
        isSelecting = true;
        // The 1.3 scale and a Canvas with override sorting order 2 on the "UI" layer draw the
        // selected card above its neighbours; the GraphicRaycaster keeps it clickable.
        transform.localScale = Vector3.one * 1.3f;
        if (!GetComponent<Canvas>())
        {
            Canvas canvas = gameObject.AddComponent<Canvas>();
            gameObject.AddComponent<GraphicRaycaster>();
            canvas.overrideSorting = true;
            canvas.sortingLayerName = "UI";
            canvas.sortingOrder = 2;
        }

        SetImage();
    }

    void SetImage(bool withSpace = true)
    {
        if (withSpace)
        {
            buffContainer.gameObject.SetActive(true);
            space.gameObject.SetActive(!btnImage.gameObject.activeSelf);
            btnImage.transform.localScale = Vector3.one * 0.7f;
            skeleGraph.transform.localScale = Vector3.one * 0.6f;
            UpdateEx.NextFrameRun(() =>
            {
                Sprite spaceSprite = space.GetComponent<Image>().sprite;
                // Places the preview at a corner of the space image chosen by dir: for a 100 by 50
                // space with a centred sprite pivot, UP gives offset (0,0) and LF gives (50,0),
                // added to the space's anchored position.
                EDir dir = inCard.dir;
                if (inCard.space == ESpace.none)
                    dir = EDir.UP;
                float pivotX = dir == EDir.LF ? 0 : 1;
                float pivotY = dir == EDir.DN ? 0 : 1;
                Vector2 dist = space.GetComponent<RectTransform>().rect.size * new Vector2(spaceSprite.pivot.x / spaceSprite.rect.width - 0.5f * pivotX,
                    spaceSprite.pivot.y / spaceSprite.rect.height - 0.5f * pivotY) + space.GetComponent<RectTransform>().anchoredPosition;
                skeleGraph.GetComponent<RectTransform>().anchoredPosition = dist;
            });
        }
        else
        {
            buffContainer.gameObject.SetActive(false);
            space.gameObject.SetActive(false);
            btnImage.transform.localScale = Vector3.one;
            skeleGraph.transform.localScale = Vector3.one;
            btnImage.GetComponent<RectTransform>().pivot = Vector2.one * 0.5f;
            btnImage.GetComponent<RectTransform>().anchoredPosition = space.GetComponent<RectTransform>().anchoredPosition;

            skeleGraph.MatchRectTransformWithBounds();
            UpdateEx.NextFrameRun(() =>
            {
                float scale = skeleGraph.rectTransform.sizeDelta.x > skeleGraph.rectTransform.sizeDelta.y ?
                desireImgSize / skeleGraph.rectTransform.sizeDelta.x : desireImgSize / skeleGraph.rectTransform.sizeDelta.y;
                // Shifts the skeleton by its scaled size times the pivot's distance from 0.5, so
                // its bounds sit centred.
                skeleGraph.rectTransform.anchoredPosition = new Vector2(skeleGraph.rectTransform.sizeDelta.x * scale * (skeleGraph.rectTransform.pivot.x - 0.5f), skeleGraph.rectTransform.sizeDelta.y * scale * (skeleGraph.rectTransform.pivot.y - 0.5f));
            });
        }
    }

    void BeDeselect()
    {
        isSelecting = false;
        transform.localScale = Vector3.one;
        // The GraphicRaycaster is destroyed before the Canvas because it requires a Canvas on the
        // same object.
        if (GetComponent<GraphicRaycaster>())
        {
            Destroy(GetComponent<GraphicRaycaster>());
        }
        if (GetComponent<Canvas>())
        {
            Destroy(GetComponent<Canvas>());
        }

        SetImage();
    }

    public override bool IsInteractable()
    {
        // As a side effect, tints the skeleton and space image white or grey to match
        // base.interactable before returning the base result.
        if (skeleGraph && space)
        {
            bool interactable = base.interactable;
            if (interactable)
            {
                skeleGraph.color = Color.white;
                space.GetComponentInChildren<Image>(true).color = Color.white;
            }
            else
            {
                skeleGraph.color = Color.grey;
                space.GetComponentInChildren<Image>(true).color = Color.grey;
            }
        }
        return base.IsInteractable();
    }

    /// <summary>
    /// Tries, in order, a rotated prop variant (new id, dir and space), then for assembly items
    /// only a rotated space, then for buildings a rotated space and dir; each case raises
    /// OnClickRotatableBtn and reruns SetupBtn.
    /// </summary>
    public void RotateProp()
    {
        Prop rotateProp = PropManager.GetRotateProp(prop.id, false);

        ESpace rotateSpace = BuildManager.GetRotateSpace(inCard.space, false);

        if (rotateProp)
        {
            OnClickRotatableBtn?.Invoke();
            inCard.id = rotateProp.id;
            Building rotateBuilding = rotateProp as Building;
            if (rotateBuilding)
            {
                inCard.dir = rotateBuilding.dir;
            }
            inCard.space = rotateProp.GetComponent<Building>().space;
            SetupBtn(inCard);
        }
        else if (rotateSpace != inCard.space && PropManager.IsAssemblyItem(prop.id))
        {
            OnClickRotatableBtn?.Invoke();
            inCard.space = rotateSpace;
            SetupBtn(inCard);
        }
        else if (rotateSpace != inCard.space && PropManager.IsBuilding(prop.id))
        {
            OnClickRotatableBtn?.Invoke();
            inCard.space = rotateSpace;
            inCard.dir = PropManager.GetRotateDir(inCard.dir);
            SetupBtn(inCard);
        }
    }

    public void ShowImprove()
    {
        if (!improve)
            return;

        improve.gameObject.SetActive(true);
        improve.GetComponent<CanvasGroup>().alpha = 0;
        // Fades in over 0.25 s, holds 2 s, fades out, then hides. Both tweens use gameObject as
        // their id, so Deactivate's DOTween.Kill stops them.
        improve.GetComponent<CanvasGroup>().DOFade(1, 0.25f).SetId(gameObject).OnComplete(() =>
            improve.GetComponent<CanvasGroup>().DOFade(0, 0.25f).SetDelay(2).SetId(gameObject).OnComplete(() =>
            {
                improve.gameObject.SetActive(false);
            }));
    }

    public override void Deactivate()
    {
        if (isSelecting)
            BeDeselect();
        DOTween.Kill(gameObject);
        improve?.gameObject.SetActive(false);
        base.Deactivate();
    }
}
