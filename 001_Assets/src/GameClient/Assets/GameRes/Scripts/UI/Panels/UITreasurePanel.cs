/*
 * Drives the treasure screen: a row of equip slots, a detail pane for the selected treasure, a
 * collection view that lists owned treasures or groups them by set, and a ticket that rolls a
 * random locked treasure. Awake builds the containers once and wires the buttons, OnActivate picks
 * a starting slot and treasure, and RefreshPanel then redraws the slots, set effect, active
 * collection view, detail pane and ticket counter. The shared state is the selected treasure, the
 * set derived from it, and the selected slot index, which clicks on treasures and slots update
 * before redrawing. Equip, unlock and roll actions change BuffManager data, save it and call
 * RefreshPanel, with unlock and roll going through a server request first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Common.Framework;
using BraroNia.Services.Core;
using DG.Tweening;
using Extensions;
using Framework.Factory;
using I2.Loc;
using TEngine;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UITreasurePanel : UIInteractivePanel
{
    /// <summary>
    /// Tickets needed for one roll; compared with the player's misc_ticket count to show the roll
    /// button and to colour the have/need counter.
    /// </summary>
    public int requireTicketNum = 1;

    /// <summary>
    /// Backing field for selectTreasure; write through the property so _selectSets stays in step.
    /// </summary>
    private EBuffId _selectTreasure = EBuffId.none;
    /// <summary>
    /// One button container per treasure, keyed by id and filled by InitTreasure in
    /// TreasureUnlockDict order. ShowOwned and ShowSets move these same containers between the
    /// owned list and the set rows rather than duplicating them.
    /// </summary>
    private readonly Dictionary<EBuffId, BuffPrepBtnContainer> _buffContainers = new Dictionary<EBuffId, BuffPrepBtnContainer>();
    /// <summary>
    /// Slot containers in the child order of slots, so a list index equals a slot index.
    /// </summary>
    private readonly List<TreasureSlotContainer> _slotContainers = new List<TreasureSlotContainer>();
    /// <summary>
    /// Maps each treasure set to its row in setsList; rebuilt by InitSets.
    /// </summary>
    private readonly Dictionary<BuffManager.TreasureSet, TreasureSetItem> _treasureSetItems = new Dictionary<BuffManager.TreasureSet, TreasureSetItem>();
    /// <summary>
    /// Every action button of the detail pane, so ShowDetailLayoutBtn can hide them all before
    /// showing the one that applies.
    /// </summary>
    private readonly List<Button> _detailButtons = new List<Button>();

    /// <summary>
    /// Tint for a set whose members are all unlocked and for the active layout tab; _lockColor is
    /// the tint for the other case.
    /// </summary>
    private readonly Color _unlockAllColor = new Color(0XF8 / 255f, 0XFE / 255f, 0X42 / 255f);
    private readonly Color _lockColor = new Color(0XA0 / 255f, 0XA0 / 255f, 0XA0 / 255f);

    #region Base Info

    [Header("Middle/Detail Info")]
    public RectTransform midDetail;
    public RectTransform detailInteractiveBtn;
    public Image interactiveBtnImg;
    public Text interactiveBtnNameTxt;
    public ScrollableText detailInfoTxt;
    public RectTransform detailSet;
    public AvoidPunctuationText setNameTxt;
    public SetInfoBtn setInfoBtn;
    public Button detailEquipAllBtn;
    public Button detailEquipBtn;
    public Button detailUnequipBtn;
    public Button detailReplacementBtn;
    public Button layoutUnlockBtn;
    public Text detailUnavailText;
    public RectTransform leftSetsEffect;
    public ScrollableText setsEffectInfoTxt;

    [Header("Middle/Slot")]
    public RectTransform slots;

    [Header("Middle/Light")]
    public RectTransform midLight;

    [Header("Middle/Roll Treasure Ticket")]
    public RectTransform rollTicket;
    public Text ticketNumTxt;
    public Button rollBtn;
    public Button midShowRollBtn;
    public Button midShowDetailBtn;

    [Header("Right/Collection")]
    public ScrollRect treasuresSetsScrollRect;
    public RectTransform setsList;
    public TreasureSetItem listItemTreasureSetItem;
    public ScrollRect treasuresScrollScrollRect;
    public RectTransform scrollList;
    public Button layoutOwnedBtn;
    public Button layoutShowSetsBtn;

    public PropComponent uIPanelTopPropComponent;

    public Sprite normalSprite;
    public Sprite setSprite;
    public Sprite lockedSprite;

    #endregion

    public bool testMode;
    public int testIndex;

    /// <summary>
    /// Setting the selection also recomputes _selectSets, so the Equip All check in
    /// ShowDetailLayoutBtn matches the current treasure.
    /// </summary>
    private EBuffId selectTreasure
    {
        get => _selectTreasure;
        set
        {
            _selectTreasure = value;
            _selectSets = SelectedSet();
        }
    }

    /// <summary>
    /// Wires buttons and builds the slot, treasure and set containers once. InitSets also re-runs
    /// on a language change to retranslate set names and effects.
    /// </summary>
    private void Awake()
    {
        layoutOwnedBtn.onClick.AddListener(ShowOwned);
        layoutShowSetsBtn.onClick.AddListener(ShowSets);
        detailEquipBtn.onClick.AddListener(Equip);
        detailUnequipBtn.onClick.AddListener(UnEquip);
        detailReplacementBtn.onClick.AddListener(Equip);
        detailEquipAllBtn.onClick.AddListener(EquipSet);
        detailEquipBtn.onClick.AddListener(Equip);
        layoutUnlockBtn.onClick.AddListener(UnlockTreasure);
        
        InitTopPropPanel();
        InitTreasure();
        InitSets();
        InitSlot();
        InitDetailBtn();

        GameEvent.AddEventListener(EventIds.event_changeLanguage, InitSets);
    }

    /// <summary>
    /// Pressing F1 re-runs InitSlot, rebuilding the slot list from the children of slots.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.F1))
            InitSlot();
    }

    /// <summary>
    /// The starting slot is the first of indexes 0 to 3 that is below computeTreasureSlotCount and
    /// empty, or 0 if none is.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        GameEvent.AddEventListener(EventIds.event_ItemDisplayPanelHide, OnItemDisplayPanelHide);
        treasuresScrollScrollRect.gameObject.SetActive(true);
        _selectSlot = 0;
        for (var i = 0; i < 4; i++)
        {
            if (GameManager.Instance.computeTreasureSlotCount > i && EBuffId.none.IsSlotIndexEmpty(i))
            {
                _selectSlot = i;
                break;
            }
        }

        // Prefers the first unlocked treasure not yet in a slot, so the detail pane opens on
        // something that can be equipped.
        foreach (var (buff, unlock) in BuffManager.Instance.TreasureUnlockDict)
        {
            if (!unlock || buff.IsTreasureSlotEquipped()) continue;
            selectTreasure = buff;
            break;
        }
        // Falls back to the first unlocked treasure. This runs only while the selection is still
        // none, and if nothing is unlocked the selection stays none.
        if (selectTreasure == EBuffId.none)
        {
            foreach (var (buff, unlock) in BuffManager.Instance.TreasureUnlockDict)
            {
                if (!unlock) continue;
                selectTreasure = buff;
                break;
            }
        }
        // Set scrolling stays off until OnActivateComplete turns it back on.
        treasuresSetsScrollRect.enabled = false;
        base.OnActivate(objs);
        // Horizontal slot spacing comes from the width of the slots rect, e.g. a 524-wide row
        // gives a spacing of 524 / 2.62 = 200.
        var cellSizeX = slots.GetComponent<RectTransform>().sizeDelta.x;
        var originalSpacing = slots.GetComponent<GridLayoutGroup>().spacing;
        slots.GetComponent<GridLayoutGroup>().spacing = new Vector2(cellSizeX / 2.62f, originalSpacing.y);
        
        var layoutGroup = scrollList.GetComponent<GridLayoutGroup>();
        
        // Spreads the owned grid so the cells that fit share the row evenly. Usable width is the
        // parent width less padding and 6, e.g. 500 − 10 − 10 − 6 = 474. With 100-wide cells four
        // fit, and the 74 left over is split over three gaps, about 24.7 each.
        var desiredWidth = scrollList.parent.GetComponent<RectTransform>().sizeDelta.x
                           - layoutGroup.padding.left
                           - layoutGroup.padding.right
                           - 6;
        var cellSize = layoutGroup.cellSize.x;
        var maxCellInRow = Mathf.FloorToInt(desiredWidth / cellSize);
        var x = (desiredWidth - maxCellInRow * cellSize) / (maxCellInRow - 1);
        layoutGroup.spacing = new Vector2(x, layoutGroup.spacing.y);
        ShowRoll();
    }

    public override void Close()
    {
        GameEvent.RemoveEventListener(EventIds.event_ItemDisplayPanelHide, OnItemDisplayPanelHide);
        base.Close();
    }

    /// <summary>
    /// Redraws with showTips true once the item display panel closes; ShowDetail receives it as
    /// dontPunch.
    /// </summary>
    private void OnItemDisplayPanelHide()
    {
        RefreshPanel(true);
    }

    protected override void OnActivateComplete()
    {
        base.OnActivateComplete();
        treasuresSetsScrollRect.enabled = true;
    }

    /// <summary>
    /// Full redraw in order: slots, set effect, whichever collection view is visible, the detail
    /// pane, then the ticket counter and roll button.
    /// </summary>
    public override void RefreshPanel(params object[] objs)
    {
        base.RefreshPanel(objs);
        ShowSlot();
        ShowSetsDetail();
        // The owned view is redrawn whenever it is visible; the sets view only when it alone is
        // shown.
        if (treasuresScrollScrollRect.gameObject.activeInHierarchy && treasuresSetsScrollRect.gameObject.activeInHierarchy)
            ShowOwned();
        else if (treasuresScrollScrollRect.gameObject.activeInHierarchy)
            ShowOwned();
        else if (treasuresSetsScrollRect.gameObject.activeInHierarchy)
            ShowSets();

        // A bool first argument is forwarded as dontPunch, which skips the selection pulse. When
        // the detail pane is hidden, the roll view is shown instead. Without arguments the detail
        // pane is redrawn normally.
        if (objs.Length > 0 && objs[0] is bool showTips)
        {
            if (midDetail.gameObject.activeInHierarchy)
                ShowDetail(selectTreasure, showTips);
            else
                ShowRoll();
        }
        else
        {
            ShowDetail(selectTreasure);
        }

        var num = SdkManager.Player.GetValue(EPropId.misc_ticket);
        // The roll button appears only while at least one treasure is still locked and the player
        // holds at least requireTicketNum tickets.
        rollBtn.gameObject.SetActive(BuffManager.Instance.TreasureUnlockDict.ContainsValue(false) && !(num < requireTicketNum));
        rollTicket.gameObject.SetActive(true);
        // The idle bob loops forever, so it starts only when no tween is running on rollTicket;
        // repeated refreshes would otherwise stack loops. SetUpdate(true) keeps it running
        // independent of Time.timeScale.
        if (!DOTween.IsTweening(rollTicket))
        {
            rollTicket.DOScale(1.05f, 1f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
            rollTicket.DOAnchorPosY(0, 1f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
        }
        // e.g. 0 tickets with 1 required shows "0/1" in red.
        ticketNumTxt.text = num + "/" + requireTicketNum;
        ticketNumTxt.color = num >= requireTicketNum ? Color.white : Color.red;
        uIPanelTopPropComponent.ItemLockHandle(EPropId.misc_ticket);
        uIPanelTopPropComponent.UpdateComponent();
    }

    #region Show Detail

    /// <summary>
    /// Works in two passes. First every container is reset to empty or locked by comparing its
    /// index with the unlocked slot count. Then each entry of the selected slot config sets the
    /// highlight, icon, equipped tint and plus sign. When there is no config, only the reset runs.
    /// </summary>
    private void ShowSlot()
    {
        var config = BuffManager.Instance.SelectSlotConfig;
        for (var i = 0; i < _slotContainers.Count; i++)
        {
            var container = _slotContainers[i];
            container.actualContent.image.color = Color.clear;

            var isLocked = i >= GameManager.Instance.computeTreasureSlotCount;
            container.locked.gameObject.SetActive(isLocked);
            container.normal.GetComponent<Image>().color = isLocked ? container.lockedColor : container.emptyColor;
        }
        if (config == null) return;

        foreach (var slot in config.slots)
        {
            var index = slot.index;
            var isLocked = index >= GameManager.Instance.computeTreasureSlotCount;
            var buffId = slot.buffId;
            var container = _slotContainers[index];
            container.selected.gameObject.SetActive(_selectSlot == index);
            // The icon is shown only for an unlocked treasure; none or a locked id leaves it
            // clear.
            container.actualContent.image.color = buffId.IsTreasureUnlock() ? Color.white : Color.clear;

            if (buffId != EBuffId.none)
            {
                container.actualContent.image.sprite = BuffManager.Instance.GetBuffById(buffId).icon;
                container.normal.GetComponent<Image>().color = container.equipColor;
                container.plus.gameObject.SetActive(false);
            }
            else container.plus.gameObject.SetActive(!isLocked);
        }
    }

    /// <summary>
    /// Shows the effect text of the set reported by the selected slot config, or hides the panel
    /// when it reports none.
    /// </summary>
    private void ShowSetsDetail()
    {
        var set = BuffManager.Instance.SelectSlotConfig.GetSet();
        if (set == null)
        {
            leftSetsEffect.gameObject.SetActive(false);
            return;
        }

        var buff = BuffManager.Instance.GetBuffById(set.effect);
        setsEffectInfoTxt.text = buff.GetTranslatedInfo();
        leftSetsEffect.gameObject.SetActive(true);
    }

    #endregion

    #region Treasure Sets

    /// <summary>
    /// Moves each set member's container under its set row, hides its background and shrinks its
    /// foreground to 0.8, then switches tabs and views. Members are shown whether unlocked or not,
    /// unlike in ShowOwned. Containers of treasures in no set stay where they were.
    /// </summary>
    private void ShowSets()
    {
        foreach (var (buffTreasureSet, setItem) in _treasureSetItems)
        {
            var treasureSet = buffTreasureSet;
            var item = setItem;
            foreach (var treasureId in treasureSet.contains)
            {
                var container = _buffContainers[treasureId];
                container.background.gameObject.SetActive(false);
                container.transform.SetParent(item.set.transform);
                container.transform.localScale = Vector3.one;
                container.foreground.localScale = Vector3.one * 0.8f;
                container.SetActive(true);
                container.actualContent.interactable = true;
            }
        }

        // Both views are scrolled back to the top before the switch.
        treasuresSetsScrollRect.verticalNormalizedPosition = 1;
        treasuresScrollScrollRect.verticalNormalizedPosition = 1;

        SetSetsData();
        layoutOwnedBtn.GetComponent<Image>().DOColor(_lockColor, 0.5f);
        layoutShowSetsBtn.GetComponent<Image>().DOColor(_unlockAllColor, 0.5f);
        treasuresScrollScrollRect.gameObject.SetActive(false);
        treasuresSetsScrollRect.gameObject.SetActive(true);
        
        SetTreasureData();
        SetsSelectedAnimation();
        // Disabling and re-enabling the layout group marks it dirty, so the rows are laid out
        // again after the reparenting.
        setsList.GetComponent<VerticalLayoutGroup>().enabled = false;
        setsList.GetComponent<VerticalLayoutGroup>().enabled = true;
        // Scrolls the sets list to the row holding the current selection, one frame later.
        ScrollTarget(selectTreasure, null);
    }

    /// <summary>
    /// Pulls every container back into scrollList with full-size foreground and background, shows
    /// only unlocked treasures, then switches to the owned view.
    /// </summary>
    private void ShowOwned()
    {
        foreach (var (treasureId, container) in _buffContainers)
        {
            container.transform.SetParent(scrollList);
            container.background.gameObject.SetActive(true);
            container.transform.localScale = Vector3.one;
            container.foreground.localScale = Vector3.one;
            container.actualContent.interactable = true;
            var unlock = treasureId.IsTreasureUnlock();
            container.SetActive(unlock);
        }

        treasuresSetsScrollRect.verticalNormalizedPosition = 1;
        treasuresScrollScrollRect.verticalNormalizedPosition = 1;

        layoutOwnedBtn.GetComponent<Image>().DOColor(_unlockAllColor, 0.5f);
        layoutShowSetsBtn.GetComponent<Image>().DOColor(_lockColor, 0.5f);
        treasuresScrollScrollRect.gameObject.SetActive(true);
        treasuresSetsScrollRect.gameObject.SetActive(false);
        SetTreasureData();
    }
    
    #endregion

    /// <summary>
    /// Spawns one container per TreasureUnlockDict entry, passing a running index to SpawnFactory,
    /// and greys out the locked ones. Each click handler captures its own id and opens that
    /// treasure's detail.
    /// </summary>
    private void InitTreasure()
    {
        _buffContainers.Clear();

        var index = 0;
        foreach (var (id, isUnlock) in BuffManager.Instance.TreasureUnlockDict)
        {
            var container = SpawnFactory.ExcludeFirstGet<BuffPrepBtnContainer>(index, scrollList);
            container.actualContent.SetupBtn(id);
            container.actualContent.onClick.AddListener(() => ShowDetail(id));
            container.actualContent.GetComponent<Image>().SetGray(!isUnlock);
            container.SetActive(true);
            container.selected.gameObject.SetActive(false);
            index++;
            _buffContainers.Add(id, container);
        }
    }

    /// <summary>
    /// The top bar shows the ticket and treasure-fragment counts.
    /// </summary>
    private void InitTopPropPanel()
    {
        var dataList = new List<PropData>()
        {
            new PropData(EPropId.misc_ticket),
            new PropData(EPropId.misc_treasureFrag),
        };

        uIPanelTopPropComponent.Init(dataList);
    }

    private void InitDetailBtn()
    {
        _detailButtons.Clear();
        _detailButtons.Add(detailEquipAllBtn);
        _detailButtons.Add(detailEquipBtn);
        _detailButtons.Add(detailUnequipBtn);
        _detailButtons.Add(detailReplacementBtn);
        _detailButtons.Add(layoutUnlockBtn);
    }

    #region Init Slot

    /// <summary>
    /// Collects slot containers in child order and gives each a click handler. index copies i
    /// because a for-loop variable is shared by every closure created in the loop.
    /// </summary>
    private void InitSlot()
    {
        _slotContainers.Clear();
        for (var i = 0; i < slots.childCount; i++)
        {
            var child = slots.GetChild(i);
            var container = child.GetComponent<TreasureSlotContainer>();
            var index = i;
            container.actualContent.onClick.AddListener(() =>
            {
                // Slots at or beyond computeTreasureSlotCount only show the unlock tip, e.g. with
                // 2 unlocked slots, indexes 2 and 3 are blocked.
                if (index > GameManager.Instance.computeTreasureSlotCount - 1)
                {
                    var showTips = LocalizationManager.GetTranslation("UI/Treasure/SlotUnlockTips");
                    UIManager.Instance.ShowInfo(showTips);
                    return;
                }

                // Clicking the selected slot again deselects it (−1) and clears the detail pane.
                if (_selectSlot == index)
                {
                    _selectSlot = -1;
                    ShowDetail(EBuffId.none);
                }
                else
                {
                    _selectSlot = index;
                    // Shows the treasure held in the slot. For an empty slot, the current
                    // selection is kept if it is unlocked and not equipped elsewhere, so it can go
                    // straight into this slot.
                    var treasureId = EBuffId.none.GetSlotConfig(index).buffId;
                    if (treasureId == EBuffId.none && selectTreasure.IsTreasureUnlock() && !selectTreasure.IsTreasureSlotEquipped())
                        treasureId = selectTreasure;

                    ShowDetail(treasureId);
                }
                ShowSlot();
                ShowSetsDetail();
                SetTreasureData();
            });
            _slotContainers.Add(container);
        }
    }

    #endregion

    #region Init Sets

    /// <summary>
    /// Fills setsList with one row per treasure set, starting at child 1 and leaving child 0 out.
    /// When the list runs short, one template copy is spawned, which is enough because index grows
    /// by one per set. Rows past the set count stay inactive after DeactivateAllChild.
    /// </summary>
    private void InitSets()
    {
        listItemTreasureSetItem.gameObject.SetActive(false);
        var treasureSets = BuffManager.Instance.TreasureSets;
        _treasureSetItems.Clear();

        var index = 1;
        setsList.DeactivateAllChild();

        foreach (var set in treasureSets)
        {
            if (setsList.childCount <= index)
            {
                GameManager.Instance.Spawn(listItemTreasureSetItem.gameObject, setsList);
            }

            var item = setsList.GetChild(index).GetComponent<TreasureSetItem>();
            item.gameObject.SetActive(true);
            var buff = BuffManager.Instance.GetBuffById(set.effect);
            item.layoutTitleTxt.text = buff.GetTranslatedName();
            item.layoutDetailTxt.text = buff.GetTranslatedInfo();
            _treasureSetItems[set] = item;
            index++;
        }
        
        SetSetsData();
    }

    /// <summary>
    /// Puts each set row at the sibling index matching its position in TreasureSets, and tints its
    /// title, frame and bottom by whether every member is unlocked. InitSets must already have
    /// filled _treasureSetItems for the same sets, or the dictionary lookup throws.
    /// </summary>
    private void SetSetsData()
    {
        var treasureSets = BuffManager.Instance.TreasureSets;

        var i = 0;
        foreach (var set in treasureSets)
        {
            var item = _treasureSetItems[set];
            item.transform.SetSiblingIndex(i);

            var unlockAll = set.contains.All(x => x.IsTreasureUnlock());
            var color = unlockAll ? _unlockAllColor : _lockColor;
            item.setImg.color = color;
            item.bottomImg.color = color;
            item.layoutTitleTxt.color = color;

            i++;
        }
    }

    #endregion

    /// <summary>
    /// Refreshes every container's grey state, selection frame, equipped mark and red-dot key, and
    /// makes its foreground visible.
    /// </summary>
    private void SetTreasureData()
    {
        foreach (var (id, container) in _buffContainers)
        {
            var isUnlock = id.IsTreasureUnlock();
            container.actualContent.transform.GetComponent<Image>().SetGray(!isUnlock);
            container.selected.gameObject.SetActive(selectTreasure == id);
            container.equipped.gameObject.SetActive(id.IsTreasureSlotEquipped());
            if (container.redDot.TryGetComponent(out RedNoteBehaviour rb))
            {
                rb.SetNotifyType(RedNoteNotify.BuffMain, (ulong)id);
            }
            container.foreground.gameObject.SetActive(true);
        }
    }

    #region Show Detail

    /// <summary>
    /// A reused one-element key list, used to clear the red dot of the shown treasure.
    /// </summary>
    private List<ulong> _tmpList = new List<ulong>();

    public void SetsSelectedAnimation()
    {
        if (treasuresSetsScrollRect.gameObject.activeInHierarchy)
        {
        }
    }

    /// <summary>
    /// Clears the red dot for id, makes it the selection and, when it is equipped, moves the slot
    /// selection to its slot. With a real id it fills the detail pane and buttons. With none it
    /// empties the pane and hides every action button, overriding what ShowDetailLayoutBtn showed.
    /// </summary>
    public void ShowDetail(EBuffId id, bool dontPunch = false)
    {
        _tmpList.Clear();
        _tmpList.Add((ulong)id);
        SingletonClass<RedNoteMgr>.instance.SetNotifyKeyValue(
            SingletonClass<RedNoteMgr>.instance.BuildKey(RedNoteNotify.BuffMain, _tmpList), false);
        ShowDetail();
        // Goes through the property, so _selectSets changes with it.
        selectTreasure = id;
        if (id.IsTreasureSlotEquipped())
        {
            _selectSlot = id.SlotIndex();
            ShowSlot();
            ShowSetsDetail();
        }

        if (id != EBuffId.none)
        {
            foreach (var (key, data) in _buffContainers)
            {
                var treasureId = key;
                var container = data;
                container.selected.gameObject.SetActive(treasureId == id);
                // The selected frame gets a short 0.1 punch unless dontPunch is set.
                if (treasureId == id && !dontPunch)
                {
                    container.selected.localScale = Vector2.one;
                    container.selected.DOPunchScale(Vector2.one * 0.1f, 0.1f);
                }
            }

            var buff = BuffManager.Instance.GetBuffById(id);
            interactiveBtnImg.color = Color.white;
            interactiveBtnImg.sprite = buff.icon;
            interactiveBtnNameTxt.text = buff.GetTranslatedName();
            detailInfoTxt.text = buff.GetTranslatedInfo();
            detailUnavailText.gameObject.SetActive(false);
            if (selectTreasure.IsTreasureBuff() && !selectTreasure.IsTreasureUnlock())
            {
                detailUnavailText.gameObject.SetActive(true);
                detailUnavailText.text = LocalizationManager.GetTranslation("UI/Treasure/Lock");
            }
            detailSet.gameObject.SetActive(false);

            ShowDetailLayoutBtn();
            // Labels set membership with the effect name and the one-based position, e.g. a third
            // member shows "#3". If a treasure is in several sets, the last one found sets the
            // label.
            foreach (var set in BuffManager.Instance.TreasureSets)
            {
                if (!set.contains.Contains(selectTreasure)) continue;
                var effectName = BuffManager.Instance.GetBuffById(set.effect).GetTranslatedName();
                var index = set.contains.IndexOf(selectTreasure) + 1;
                setNameTxt.text = $"{effectName}: #{index}";
                setInfoBtn.SetupBtn(selectTreasure);
                setInfoBtn.gameObject.SetActive(true);
                detailSet.gameObject.SetActive(true);
            }

            SetsSelectedAnimation();
            SetTreasureData();
        }
        else
        {
            ShowDetailLayoutBtn();
            interactiveBtnImg.color = Color.clear;
            detailUnavailText.gameObject.SetActive(false);
            detailSet.gameObject.SetActive(false);
            interactiveBtnNameTxt.text = string.Empty;
            detailInfoTxt.text = string.Empty;
            detailEquipAllBtn.gameObject.SetActive(false);
            detailEquipBtn.gameObject.SetActive(false);
            detailUnequipBtn.gameObject.SetActive(false);
            detailReplacementBtn.gameObject.SetActive(false);
            layoutUnlockBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides all action buttons, then shows one path: unlock for a locked treasure, otherwise
    /// unequip, equip into an empty selected slot, or replace the occupant. Equip All is added only
    /// when the set size equals the slot count and every member is unlocked but not all are
    /// equipped.
    /// </summary>
    public void ShowDetailLayoutBtn()
    {
        for (var i = 0; i < _detailButtons.Count; i++)
        {
            _detailButtons[i].gameObject.SetActive(false);
        }

        if (!selectTreasure.IsTreasureUnlock())
        {
            // The unlock button shows fragments held over requireUnlockFragNum, e.g. "30/50" in
            // red and not clickable until 50 are held.
            var r = SdkManager.Player.GetValue(EPropId.misc_treasureFrag) >= requireUnlockFragNum;
            layoutUnlockBtn.transform.GetChild(1).GetComponent<Text>().text =
                SdkManager.Player.GetValue(EPropId.misc_treasureFrag) + "/" + requireUnlockFragNum;
            layoutUnlockBtn.transform.GetChild(1).GetComponent<Text>().color = r ? Color.white : Color.red;
            layoutUnlockBtn.transform.GetChild(2).GetComponent<Text>().color = r ? Color.white : Color.red;
            layoutUnlockBtn.interactable = r;
            layoutUnlockBtn.gameObject.SetActive(true);
            uIPanelTopPropComponent.ItemLockHandle(EPropId.misc_treasureFrag);
            return;
        }

        if (selectTreasure.IsTreasureSlotEquipped())
            detailUnequipBtn.gameObject.SetActive(true);
        else if (EBuffId.none.IsSlotIndexEmpty(_selectSlot))
            detailEquipBtn.gameObject.SetActive(true);
        else
            detailReplacementBtn.gameObject.SetActive(true);

        detailEquipAllBtn.gameObject.SetActive(_selectSets != null && GameManager.Instance.computeTreasureSlotCount ==
                                               _selectSets.contains.Count && AllUnlock() && !IsEquipSet());
    }

    /// <summary>
    /// Puts the selection into the selected slot, saves and redraws.
    /// </summary>
    public void Equip()
    {
        BuffManager.Instance.InitTreasureSlotConfigs();
        selectTreasure.Equip(_selectSlot);
        GameManager.Instance.SaveTreasure();
        RefreshPanel();
    }

    /// <summary>
    /// Writes none into the selected slot, saves and redraws.
    /// </summary>
    public void UnEquip()
    {
        EBuffId.none.Equip(_selectSlot);
        GameManager.Instance.SaveTreasure();
        RefreshPanel();
    }

    /// <summary>
    /// Equips set member i into slot i, so a four-member set fills slots 0 to 3, then saves once.
    /// </summary>
    public void EquipSet()
    {
        var set = _selectSets;
        if (set == null) return;
        for (var i = 0; i < set.contains.Count; i++)
        {
            var id = set.contains[i];
            id.Equip(i);
        }

        GameManager.Instance.SaveTreasure();
        RefreshPanel();
    }

    /// <summary>
    /// Asks the server to exchange fragments for the selected treasure. On success the treasure is
    /// marked unlocked locally, saved and logged, and the item display panel shows it, redrawing
    /// with showTips true when closed. On failure a retry dialog appears and nothing changes.
    /// </summary>
    public void UnlockTreasure()
    {
        var request = new ItemOperateRequest("treasureUnlock");
        SdkManager.TreasureExchange(request, selectTreasure)
            .Subscribe(result =>
            {
                if (!result.IsOk())
                {
                    DialogController.ShowLostConnectRetryDialog();
                    return;
                }
                BuffManager.Instance.TreasureUnlockDict[selectTreasure] = true;
                GameManager.Instance.SaveTreasure(); 
                AnalyzeManager.TreasureExchange(selectTreasure, requireUnlockFragNum);
                UIManager.Instance.UIItemDisplayPanel.SetActive(true, new Dictionary<EBuffId, int>
                {
                    {selectTreasure, 1}
                }, (Action) (() => { RefreshPanel(true); }));
            });
    }

    /// <summary>
    /// Raised with the id of a rolled treasure after it has been saved as unlocked.
    /// </summary>
    public static UnityAction<EBuffId> OnRollNewTreasure;

    /// <summary>
    /// Set of the current selection, or null; kept in step by the selectTreasure setter.
    /// </summary>
    private BuffManager.TreasureSet _selectSets;
    /// <summary>
    /// Selected slot index; −1 after a slot click deselects.
    /// </summary>
    private int _selectSlot;

    /// <summary>
    /// Finds the first set containing the treasure (the selection by default) and rejects sets
    /// smaller than the unlocked slot count, e.g. with 4 slots a 3-member set yields null.
    /// </summary>
    private BuffManager.TreasureSet SelectedSet(EBuffId? treasureId = null)
    {
        treasureId ??= selectTreasure;

        var set = BuffManager.Instance.TreasureSets.FirstOrDefault(t => t.contains.Contains(treasureId.Value));
        if (set == null) return null;
        if (set.contains.Count < GameManager.Instance.computeTreasureSlotCount) return null;
        return set;
    }
    
    /// <summary>
    /// False when there is no selected set; IsEquipSet behaves the same way.
    /// </summary>
    private bool AllUnlock()
    {
        return _selectSets?.contains.All(x => x.IsTreasureUnlock()) == true;
    }

    private bool IsEquipSet()
    {
        return _selectSets?.contains.All(x => x.IsTreasureSlotEquipped()) == true;
    }

    #endregion

    #region Roll Treasure

    [SerializeField] private Material grayMaterial;

    public void ShowRoll()
    {
    }

    public void ShowDetail()
    {
    }

    /// <summary>
    /// Spins and shakes the ticket for one second, then asks the server for a roll. The tweens
    /// carry rollTicket as id, so DOKill stops them on every exit path. treasureMode is true during
    /// the request and is reset on success, failure and error.
    /// </summary>
    public void RollNewTreasure()
    {
        rollTicket.DOKill();
        AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_treasure_roll);
        rollBtn.gameObject.SetActive(false);
        rollTicket.DOLocalRotate(new Vector3(0, 0, 180), 0.1f).SetRelative().SetLoops(-1, LoopType.Incremental)
            .SetEase(Ease.Linear).SetId(rollTicket);

        rollTicket.DOShakeScale(1f, 1f, 10, 90, true).OnComplete(() =>
        {
            rollTicket.rotation = Quaternion.identity;
            rollTicket.localScale = Vector3.one;
            rollTicket.anchoredPosition = new Vector2(0, -10);
            
            UIItemDisplayPanel.treasureMode = true;
            SdkManager.TreasureRoll(new ItemOperateRequest("treasureRolling"))
                .Subscribe(result =>
                {
                    UIItemDisplayPanel.treasureMode = false;
                    if (!result.IsOk())
                    {
                        rollBtn.gameObject.SetActive(true);
                        rollTicket.DOKill();
                        DialogController.ShowLostConnectRetryDialog();
                        return;
                    }

                    // Takes the first result entry whose payload is a non-none EBuffId. A result
                    // without one leaves the unlock data unchanged and only restores the button.
                    var result1 = result.Unwrap().FirstOrDefault(t => t.e is EBuffId { } e && e != EBuffId.none);
                    if (result1 is not null && result1.e is EBuffId treasureId)
                    {
                        var all = new List<EBuffId>();
                        foreach (var (treasure, unlock) in BuffManager.Instance.TreasureUnlockDict)
                        {
                            if (unlock == false)
                                all.AddNew(treasure);
                        }

                        BuffManager.Instance.TreasureUnlockDict[treasureId] = true;
                        GameManager.Instance.SaveTreasure();
                        OnRollNewTreasure?.Invoke(treasureId);
                    }

                    rollBtn.gameObject.SetActive(true);
                    rollTicket.DOKill();
                },
                _ =>
                {
                    UIItemDisplayPanel.treasureMode = false;
                    rollBtn.gameObject.SetActive(true);
                    rollTicket.DOKill();
                    DialogController.ShowLostConnectRetryDialog();
                });
        }).SetId(rollTicket);
    }

    /// <summary>
    /// Locks both scroll views and tab buttons, waits a frame for layout, and scrolls to the new
    /// treasure. It then flies a copy of its container from the ticket to it, and restores input
    /// and redraws when the copy lands.
    /// </summary>
    private void GetNewTreasureAnimation(EBuffId result)
    {
        treasuresScrollScrollRect.StopMovement();
        treasuresSetsScrollRect.StopMovement();
        treasuresScrollScrollRect.vertical = false;
        treasuresSetsScrollRect.vertical = false;
        layoutOwnedBtn.interactable = false;
        layoutShowSetsBtn.interactable = false;
        if (treasuresScrollScrollRect.gameObject.activeSelf) _buffContainers[result].gameObject.SetActive(true);
        UpdateEx.NextFrameRun(() =>
        {
            ScrollTarget(result, () =>
            {
                var origin = _buffContainers[result].gameObject;
                var temp = GameManager.Instance.Spawn(origin, transform);
                var container = temp.GetComponent<BuffPrepBtnContainer>();
                temp.gameObject.SetActive(true);
                temp.transform.rectTransform().sizeDelta = origin.transform.rectTransform().rect.size;
                container.actualContent.interactable = true;
                container.actualContent.GetComponent<Image>().material = null;
                container.selected.gameObject.SetActive(false);
                container.equipped.gameObject.SetActive(false);
                container.redDot.gameObject.SetActive(false);

                temp.transform.position = rollTicket.transform.position;
                UpdateEx.DelayRun(ticketDelay, () =>
                {
                    var temp1 = 0f;
                    // Tweens a 0 to 1 factor instead of the position and re-reads both endpoints
                    // each step, so the copy reaches the container even if either end moves.
                    DOTween.To(() => temp1, value =>
                    {
                        temp1 = value;
                        temp.transform.position =
                            Vector3.Lerp(rollTicket.transform.position, origin.transform.position, temp1);
                    }, 1f, ticketDuration).OnComplete(() =>
                    {
                        GameManager.Instance.Destroy(temp, 0);
                        treasuresScrollScrollRect.vertical = true;
                        treasuresSetsScrollRect.vertical = true;
                        layoutOwnedBtn.interactable = true;
                        layoutShowSetsBtn.interactable = true;
                        RefreshPanel(true);
                    });
                });
            });
        });
    }

    /// <summary>
    /// Scrolls vertically only when the child is not fully inside the viewport; both bounds are
    /// flattened to x = 0, so only height counts. Content shorter than the viewport is left alone.
    /// Otherwise, e.g. content 1000, viewport 400 and a child at y −700 scrolls to min(700, 600) =
    /// 600.
    /// </summary>
    private void ScrollTarget(ScrollRect scrollRect, RectTransform child)
    {
        var localPos = scrollRect.viewport.transform.InverseTransformPoint(child.transform.position);
        var bounds = new Bounds(localPos, child.rect.size);

        var viewportBounds = new Bounds(Vector3.zero, scrollRect.viewport.rect.size);
        bounds.SetMinMax(new Vector3(0, bounds.min.y), new Vector3(0, bounds.max.y));
        if (viewportBounds.Contains(bounds.max) && viewportBounds.Contains(bounds.min)) return;

        var position = scrollRect.content.anchoredPosition;
        if (scrollRect.content.rect.height - scrollRect.viewport.rect.height < 0) return;
        position.y = Mathf.Clamp(-child.anchoredPosition.y, 0, scrollRect.content.rect.height - scrollRect.viewport.rect.height);
        scrollRect.content.anchoredPosition = position;
    }

    /// <summary>
    /// Picks the target for the visible view: the container in the owned view, or the set row in
    /// the sets view. A none id returns without calling back. A treasure in no set while the sets
    /// view is shown calls back without scrolling. Scrolling waits one frame so layout has settled.
    /// </summary>
    private void ScrollTarget(EBuffId result, Action callback)
    {
        if (result == EBuffId.none) return;
        var set = BuffManager.Instance.TreasureSets.FirstOrDefault(t => t.contains.Contains(result));
        if (set == null && !treasuresScrollScrollRect.gameObject.activeInHierarchy)
        {
            callback?.Invoke();
            return;
        }
        var childRectTransform = treasuresScrollScrollRect.gameObject.activeInHierarchy
            ? _buffContainers[result].transform.rectTransform()
            : _treasureSetItems[set].transform.rectTransform();
        var scrollRect = treasuresScrollScrollRect.gameObject.activeInHierarchy
            ? treasuresScrollScrollRect.GetComponent<ScrollRect>()
            : treasuresSetsScrollRect.GetComponent<ScrollRect>();
        if (!treasuresScrollScrollRect.gameObject.activeInHierarchy) SetSetsData();
        UpdateEx.NextFrameRun(() =>
        {
            ScrollTarget(scrollRect, childRectTransform);
            callback?.Invoke();
        });
    }

    #endregion

    /// <summary>
    /// Stops the ticket tweens, resets the ticket to the rest pose used after a roll, and hands
    /// control back through PlayerController.Interact.
    /// </summary>
    public void ClosePanel()
    {
        rollTicket.DOKill();
        rollTicket.localScale = Vector3.one;
        rollTicket.anchoredPosition = new Vector2(0, -10);
        PlayerController.Instance.Interact();
    }

    #region FreeBee

    /// <summary>
    /// Delay in seconds before the copy leaves the ticket; ticketDuration is the length of its
    /// flight.
    /// </summary>
    public float ticketDelay = 0.7f;

    public float ticketDuration = 0.3f;

    /// <summary>
    /// Fragments needed to unlock one treasure; also reported to analytics.
    /// </summary>
    public int requireUnlockFragNum = 50;
    public int fragReturnNum = 5;

    #endregion

    /// <summary>
    /// Removes both event listeners; the item display listener is also removed in Close.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvent.RemoveEventListener(EventIds.event_changeLanguage, InitSets);
        GameEvent.RemoveEventListener(EventIds.event_ItemDisplayPanelHide, OnItemDisplayPanelHide);
    }
}
