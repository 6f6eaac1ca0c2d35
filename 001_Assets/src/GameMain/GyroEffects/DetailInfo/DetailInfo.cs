/*
 * Drives a card information panel. ShowDetail uses style to choose between a card view, a generic
 * view handled by OtherDetail and a training-camp view, and switches the matching child transforms
 * on or off. For a card it fills in stats, the level badge, the team label and colour, and either
 * plain data or damage figures. It then opens one of three tabs (capacity, intensify, unlock),
 * whose buttons act as mutually exclusive toggles. The training-camp part shows per-level progress
 * blocks, property rows and a browsable list of enchants unlocked at set levels, keyed by
 * selectingCard and a running offset. The last card shown is kept so Refresh can redraw it, and
 * button listeners exist only while the component is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using Framework.Language;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DetailInfo : MonoBehaviour
{
    
    // Card
    
    public DetailInfoStyle style;

    public Button capacityBtn;
    public Button intensifyBtn;
    public Button unlockBtn;

    /// <summary>
    /// When set, a card view also checks whether the card's team is still locked, and may switch to
    /// the unlock tab.
    /// </summary>
    public bool showUnLockBtn = false;
    public bool hideIntensifyBtn = false;
    
    public Transform cardDetail;
    public Transform otherDetail;
    public Transform detailPanel;
    public RectTransform birdSign;
    public RectTransform towerSign;
    public RectTransform otherSign;
    public RectTransform properties;
    public RectTransform enchantPanel;
    public Image levelShow;
    public Transform dataPanel;
    public Transform dpsPanel;
    /// <summary>
    /// Chooses which sub-panel a card view shows; Dps also fills the four damage texts from the
    /// card info.
    /// </summary>
    public DetailType detailType = DetailType.Data;


    public Text damageTxt;
    public Text dpsTxt;
    public Text killTxt;
    public Text numTxt;

    public Transform cardTypeParent;

    private Dictionary<ETeamId, string> _cardTypeColor;

    /// <summary>
    /// Team colours as HTML hex strings, built on first read or whenever the dictionary is found
    /// empty. UpdateTeamCardType indexes it by team, so every team it can meet needs an entry.
    /// </summary>
    public Dictionary<ETeamId, string> cardTypeColor {
        get {
            if (_cardTypeColor == null || _cardTypeColor.Count == 0) {
                _cardTypeColor = new Dictionary<ETeamId, string>();
                _cardTypeColor.Add(ETeamId.warMaster, "#FF4546");
                _cardTypeColor.Add(ETeamId.deathSquad, "#77EBBC");
                _cardTypeColor.Add(ETeamId.doveTeam, "#ABBEDC");
                _cardTypeColor.Add(ETeamId.mistShadow, "#7B63DB");
                _cardTypeColor.Add(ETeamId.strangeTeam, "#FFBD42");
                _cardTypeColor.Add(ETeamId.eagleEyes, "#75AD56");
                _cardTypeColor.Add(ETeamId.lightArmy, "#FEFA99");
                _cardTypeColor.Add(ETeamId.none, "#9498A1");
                _cardTypeColor.Add(ETeamId.magician, "#639FDB");
                _cardTypeColor.Add(ETeamId.trickMaster, "#3C3D41");
            }

            return _cardTypeColor;
        }
    }

    /// <summary>
    /// Write-only: toggles the first child of cardDetail, and only when cardDetail is assigned.
    /// </summary>
    public bool lvShow {
        set {
            if (cardDetail) {
                cardDetail.GetChild(0).gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Team and card of the last card view. They are kept so UpdateTeamCardType, which OnEnable
    /// also runs, can relabel without the card info; until a card is shown they stay none.
    /// </summary>
    private ETeamId _teamId = ETeamId.none;
    private EPropId _propId = EPropId.none;


    public void SetBuffList(List<CardBuffDatas.FCardBuffData> buffList, Prop prop) {
        if (cardDetail) {
            cardDetail.GetComponent<CardDetail>()?.SetEnchants(buffList, prop);
        }
    }

    public void SetListContent(List<string> list) {
        if (cardDetail) {
            var cardDetailCmp = cardDetail.GetComponent<CardDetail>();
            cardDetailCmp?.SetDesc(list);
        }
    }

    /// <summary>
    /// Finds a descendant named info anywhere under the CardDetail and replaces its text. Does
    /// nothing if either is missing.
    /// </summary>
    public void SetDesc(string content) {
        if (cardDetail) {
            var cardDetailCmp = cardDetail.GetComponent<CardDetail>();
            if (cardDetailCmp) {
                var infoTrans = cardDetailCmp.transform.FindDeepChild("info");
                if (infoTrans) {
                    infoTrans.GetComponent<Text>().text = content;
                }
            }
        }
    }

    /// <summary>
    /// Places and sizes spaceImg by the sprite it holds at that moment. The two named sprites get
    /// fixed boxes; any other sprite is scaled from its pixel rect, e.g. a 251×100 rect becomes
    /// about 100×39.8.
    /// </summary>
    void SetSpaceImage() {
        var cardSkinComp = cardDetail.FindDeepChild("spaceImg").GetComponent<Image>();
        var spaceRect = cardSkinComp.GetComponent<RectTransform>();
        switch (cardSkinComp.sprite.name) {
            case "PauseUI_01_12":
                spaceRect.localPosition = new Vector3(-10.9f, 5.2f, 0);
                spaceRect.sizeDelta = new Vector2(20.6f, 50.5f);
                break;
            case "PauseUI_01_13":
                spaceRect.localPosition = new Vector3(-31.5f, 25.9f, 0);
                spaceRect.sizeDelta = new Vector2(50.1f, 16.0f);
                break;
            default:
                spaceRect.localPosition = new Vector3(-10.1f, 26, 0);
                spaceRect.sizeDelta = cardSkinComp.sprite.rect.size / 2.51f;
                break;
        }
    }

    /// <summary>
    /// Shows the level badge from the card's LevelComponent. If the card has none, or its level
    /// list is empty, the first related prop that has levels is used instead. A current level of -1
    /// shows sprite 0, and the badge is hidden when no levelled prop is found.
    /// </summary>
    void SetLevelImage(FCardTypeInfo info) {
        if (info == null) {
            return;
        }
        var prop = PropManager.GetProp(info.id);
        var lvComp = prop.GetComponent<LevelComponent>();
        if (!lvComp || lvComp.levelInfos.Count <= 0) {
            foreach (var tmpCardID in prop.relatedProp) {
                var tmpProp = PropManager.GetProp(tmpCardID);
                if (tmpProp.GetComponent<LevelComponent>() && tmpProp.GetComponent<LevelComponent>().levelInfos.Count > 0) {
                    prop = tmpProp;
                    lvComp = tmpProp.GetComponent<LevelComponent>();
                    break;
                }
            }
        }

        if (lvComp && lvComp.levelInfos.Count > 0) {
            var showLv = lvComp.currentLv;
            if (showLv == -1) {
                showLv = 0;
            }
            levelShow.sprite = TeamManager.Instance.lvSprites[showLv];
            levelShow.gameObject.SetActive(true);
        } else {
            levelShow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Damage above 999999 is shown in thousands with a K, e.g. 1234567 becomes 1235K. The
    /// per-second value divides by uptime, replacing a zero uptime with 1e-8 so the result stays
    /// finite.
    /// </summary>
    void UpdateDpsInfo(FCardTypeInfo inCard) {
        if (inCard.dmg > 999999) {
            damageTxt.text = $"{inCard.dmg / 1000f:0}";
            damageTxt.text += "K";
        }
        else
        {
            damageTxt.text = $"{inCard.dmg:0}";
        }
        dpsTxt.text = $"{inCard.dmg / (inCard.uptime == 0 ? (inCard.uptime + 0.00000001f) : inCard.uptime):0}";
        killTxt.text = $"{inCard.kill}";
        numTxt.text = $"{inCard.useCount}";
    }

    /// <summary>
    /// Redraws only the last FCardTypeInfo passed to ShowDetail; other objects are not remembered.
    /// </summary>
    public void Refresh() {
        if (_lastInfo != null) {
            ShowDetail(_lastInfo);
        }
    }
    
    /// <summary>
    /// The unlock panel is hidden first, so only the unlock check below can reopen it. In the card
    /// style, an FCardTypeInfo fills the card view and opens the capacity tab if the intensify
    /// button is hidden, otherwise the intensify tab; any other object goes to OtherDetail. The
    /// train style ignores obj and works from selectingCard.
    /// </summary>
    public void ShowDetail<T>(T obj) {
        unlockPanel.gameObject.SetActive(false);
        if (style == DetailInfoStyle.CardDetail) {
            if (obj is FCardTypeInfo) {
                var info = obj as FCardTypeInfo;
                _lastInfo = info;
                detailPanel.gameObject.SetActive(true);
                ShowFCardTypeInfoDetail(info);
                unlockBtn.gameObject.SetActive(false);
                if (hideIntensifyBtn) {
                    ShowCapacity();
                } else {
                    ShowIntensify();
                }
                if (showUnLockBtn) {
                    UpdateUnLockTipPanel(info.id);
                }
                // Runs after UpdateUnLockTipPanel, which hides this button, so its final
                // visibility depends on hideIntensifyBtn alone.
                intensifyBtn.gameObject.SetActive(!hideIntensifyBtn);
            }
            else if(!(obj is FCardTypeInfo))
            {
                cardDetail.gameObject.SetActive(false);
                cardTypeParent.gameObject.SetActive(false);
                otherDetail.gameObject.SetActive(true);
                detailPanel.gameObject.SetActive(false);
                trainCampDetail.gameObject.SetActive(false);
                otherDetail.GetComponent<OtherDetail>().SetupCardDetail(obj);
            }
        }
        else if (style == DetailInfoStyle.TrainDetail) {
            trainCampDetail.gameObject.SetActive(true);
            cardTypeParent.gameObject.SetActive(false);
            cardDetail.gameObject.SetActive(false);
            otherDetail.gameObject.SetActive(false);
            detailPanel.gameObject.SetActive(true);
            UpdateUnLockTipPanel(selectingCard);
        }
        
    }

    /// <summary>
    /// Compares the player's stored count for the card's team with the count the server table
    /// requires; a missing entry counts as 0. E.g. required 5 and has 3 means locked: the unlock
    /// button and tab show, with the condition text formatted with 5. Having 5 or more opens the
    /// capacity tab instead. A none id just hides the panel.
    /// </summary>
    public void UpdateUnLockTipPanel(EPropId id) {
        if (id == EPropId.none) {
            unlockPanel.gameObject.SetActive(false);
            return;
        }
        var teamId = TeamManager.Instance.GetTeamByCard(id);
        var propCnt = ServerDataTable.GetTeamPropCnt(id);
        var has = 0;
        if (SdkManager.Player.Exist(teamId)) {
            has = SdkManager.Player.GetValue(teamId);
        }
        var isLocked = has < propCnt;
        unlockBtn.gameObject.SetActive(isLocked);
        intensifyBtn.gameObject.SetActive(false);
        if (isLocked) {
            unlockContent.text = string.Format(Lang.T("UI/DetailInfo/UnlockConditions"), propCnt);

            unlockAccess.text = TeamManager.Instance.GetCardAccessDesc(id);
            ShowUnLock();
        }
        else {
            ShowCapacity();

        }
    }


    /// <summary>
    /// Activates the card view and its sub-panels, then fills them in order. CardDetail setup runs
    /// before SetSpaceImage, which reads whatever sprite spaceImg holds by then. The team and card
    /// ids are stored before UpdateTeamCardType reads them.
    /// </summary>
    void ShowFCardTypeInfoDetail(FCardTypeInfo inCardTypeInfo) {
        cardDetail.gameObject.SetActive(true);
        cardTypeParent.gameObject.SetActive(true);
        otherDetail.gameObject.SetActive(false);
        trainCampDetail.gameObject.SetActive(false);
        switch (detailType) {
            case DetailType.Data:
                dataPanel.gameObject.SetActive(true);
                dpsPanel.gameObject.SetActive(false);
                break;
            case DetailType.Dps:
                dataPanel.gameObject.SetActive(false);
                dpsPanel.gameObject.SetActive(true);
                UpdateDpsInfo(inCardTypeInfo);
                break;
        }
       
        var card = inCardTypeInfo;
        var cardDetailCmp = cardDetail.GetComponent<CardDetail>();
        cardDetailCmp.skinSize = 45;
        cardDetailCmp.SetupCardDetail(card);
        SetSpaceImage();
        
        SetLevelImage(card);
        var numShowText = base.transform.FindDeepChild("numTxt").GetComponent<Text>();

        if (numShowText) {
            var temSlotNum = inCardTypeInfo.GetMaxNum();
            // A max number of zero or less falls back to 1, so the division below never divides by
            // zero; e.g. max 2 and count 6 read 2x3.
            if (temSlotNum <= 0) {
                temSlotNum = 1;
            }

            numShowText.text = temSlotNum + "x" + (inCardTypeInfo.getCount / temSlotNum);
        }

        var priceText = base.transform.FindDeepChild("costNumTxt").GetComponent<Text>();
        if (priceText) {
            priceText.text = inCardTypeInfo.GetPrice().ToString();
        }

        _teamId = TeamManager.Instance.GetTeamByCard(inCardTypeInfo.id);
        _propId = inCardTypeInfo.id;
        UpdateTeamCardType();
        UpdateCardSign();

        UpdateProperty(properties, inCardTypeInfo);

    }

    /// <summary>
    /// Ids strictly between 70000 and 70021 get the NPC label. Other ids are translated with a key
    /// made of the translate type and the team name joined by a slash. The background takes the
    /// team colour, and the layout is rebuilt a frame later so size changes from the new text are
    /// laid out.
    /// </summary>
    void UpdateTeamCardType()
    {
        var teamTypeTrans = cardTypeParent.FindDeepChild("CardType");
        Text teamTypeText = null;
        if (teamTypeTrans && teamTypeTrans.TryGetComponent<Text>(out teamTypeText))
        {
            if((int)_propId>70000 && (int)_propId<70021)
            {
                teamTypeText.text = Lang.T("UI/DetailInfo/NpcName");
            }
            else
            {
                teamTypeText.text = Lang.T(string.Format("{0}/{1}", ETranslateType.ETeamId,_teamId));
            }
        }
        var cardTypeBg = cardTypeParent.GetComponent<Image>();
        if(cardTypeBg && ColorUtility.TryParseHtmlString(cardTypeColor[_teamId], out var color))
        {
            cardTypeBg.color = color;
        }
        UpdateEx.NextFrameRun(() =>
        {
            cardTypeBg.rectTransform.ForceChildLayoutUpdates();
            LayoutRebuilder.MarkLayoutForRebuild(cardTypeParent.rectTransform());
        });
    }

    /// <summary>
    /// All three signs are hidden for every card.
    /// </summary>
    void UpdateCardSign()
    {
        birdSign.gameObject.SetActive(false);
        towerSign.gameObject.SetActive(false);
        otherSign.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// An assembly item shows the stats of the first prop keyed in its CraftBarrack. Each row is
    /// enabled first, then the name of its first child picks a stat. The row stays visible only
    /// when that stat is meaningful (hp above 1, attack speed above 0, damage above 0.5, nonzero
    /// armour plus offset, range of at least 1); otherwise it is hidden.
    /// </summary>
    void UpdateProperty(Transform properties, FCardTypeInfo inCardTypeInfo) {
        
        if (properties == null || inCardTypeInfo == null) {
            return;
        }

        var prop = PropManager.GetProp(inCardTypeInfo.id);
        
        if (PropManager.IsAssemblyItem(prop.id))
        {
            prop = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key);
        }
        var hpComp = prop.GetComponent<HPComponent>();
        var ai = prop.GetComponent<AIController>();
        for (int i = 0; i < properties.childCount; ++i) {
            var proTransform = properties.GetChild(i).GetChild(0);
            (proTransform.parent).gameObject.SetActive(true);
            if (proTransform.name == "hp" && hpComp && hpComp.ModedMaxHP > 1) {
                proTransform.Find("val").GetComponent<Text>().text = hpComp.ModedMaxHP.ToString();
            } else if (proTransform.name == "atkSpd" && ai && ai.ModedAtkSpd > 0) {
                // Rounds to one decimal, e.g. 1.27 becomes 1.3.
                var atkSpd = Mathf.Round(ai.ModedAtkSpd * 10) / 10f;
                proTransform.Find("val").GetComponent<Text>().text = string.Format("{0}", atkSpd);
            }

            else if (proTransform.name == "dmg" && ai && ai.ModedBaseAtk > 0.5f) {
                proTransform.Find("val").GetComponent<Text>().text = ai.ModedBaseAtk.ToString();
            } else if (proTransform.name == "def" && hpComp && Mathf.Abs(hpComp.Armor + hpComp.armorOffset)>0) {
                // The visibility test above includes armorOffset, but the value shown is the base
                // Armor rounded to one decimal.
                var val = Mathf.Round(hpComp.Armor * 10) / 10f;
                proTransform.Find("val").GetComponent<Text>().text = $"{val}";
            } else if (proTransform.name == "range" && ai && ai.GetRange() >= 1) {
                proTransform.Find("val").GetComponent<Text>().text = ai.GetRange().ToString();
            } else {
                (proTransform.parent).gameObject.SetActive(false);
            }
        }
    }


    #region TrainCamp
    /// <summary>
    /// Calls the DeactivateAllChild extension on the transform three levels above hpText.
    /// </summary>
    public void DeactivateAllChild() {
        hpText.transform.parent.parent.parent.DeactivateAllChild();
    }

    /// <summary>
    /// A property without a matching text field leaves go null and changes nothing. A nonzero bonus
    /// is appended in green with a plus sign, e.g. base 12.34 and add 1.5 give 12.3 then +1.5. The
    /// row two levels up is then shown.
    /// </summary>
    public void ModifyPropertyDesc(EProperty property, float baseValue, float addValue = 0) {
        Text go = null;
        switch (property) {
            case EProperty.hp:
                go = hpText;
                break;
            case EProperty.atkSpd:
                go = atkSpdText;
                break;
            case EProperty.dmg:
                go = dmgText;
                break;
            case EProperty.def:
                go = defText;
                break;
            case EProperty.range:
                go = rangeText;
                break;
            case EProperty.heal:
                go = healText;
                break;
        }

        if (go) {
            go.text = addValue != 0
                ? $"{baseValue:0.#}<color=#BFFF9E>+{addValue:0.#}</color>"
                : $"{baseValue:0.#}";
            go.color = Color.white;
            go.transform.parent.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Maps each unlock level to its buff's translated text, skipping entries whose unlock level is
    /// 0. Returns null when the card has no buff list. Unlock levels must be distinct, since
    /// ToDictionary rejects duplicate keys.
    /// </summary>
    public Dictionary<int, string> GetEnchantInfoDict(EPropId id) {
        if (BuffManager.Instance.CardBuffsDict.TryGetValue(id, out var enchantInfo)) {
            return enchantInfo.Where(t => t.unlockLv != 0)
                .ToDictionary(buffData => buffData.unlockLv,
                    buffData => BuffManager.GetBuffByInfo(buffData.buffOvrdInfo).GetTranslatedInfo());
        }

        return null;
    }
    
    [Header("TrainCamp")]
    public Transform trainCampDetail;

    /// <summary>
    /// Card the training views work on; ShowDetail in the train style, UpdateProgress and
    /// SwitchEnchant all read it.
    /// </summary>
    public EPropId selectingCard = EPropId.none;

    public Image trainLevelShow;

    public Text levelUnlockText;
    public Text levelDescText;
    public Button layoutLeftBtn;
    public Button layoutRightBtn;
    public Transform levelProgressBlocks;
    public Transform unlockPanel;
    public Transform capacityPanel;
    public Text unlockContent;
    public Text unlockAccess;

    /// <summary>
    /// Running sum of arrow presses, added to the enchant index in SwitchEnchant. Only the
    /// resulting index is clamped, not this sum; ResetEnChantOffset sets it back to 0.
    /// </summary>
    private int _enchantOffset;

    public Text hpText;
    public Text atkSpdText;
    public Text dmgText;
    public Text defText;
    public Text rangeText;
    public Text healText;

    private readonly Color _enchantColor = new Color(0.7725490E+0f, 0.8901961E+0f, 0.1764706E+0f);
    private readonly Color _normalColor = new Color(1.0000000E+0f, 0.6823530E+0f, 0.2901961E+0f);
    private readonly Color _unlockColor = new Color(0.4549020E+0f, 0.4549020E+0f, 0.4549020E+0f);

    /// <summary>
    /// Block i stands for level i+1. Blocks below currentLv get the normal colour. The rest get the
    /// unlock colour, or the enchant colour where level i+1 unlocks an enchant. The first unreached
    /// block pulses from the unlock colour to its own colour, or to the normal colour if its own
    /// would be the unlock colour. E.g. currentLv 2 with an enchant at level 4: blocks 0 and 1 are
    /// normal, block 2 pulses towards normal, block 3 takes the enchant colour.
    /// </summary>
    public void UpdateProgress(int currentLv) {
        var i = 0;
        var dict = GetEnchantInfoDict(selectingCard);

        Image nextProgressImage = null;
        var nextProgressColor = _unlockColor;
        for (var index = 0; index < levelProgressBlocks.childCount; index++) {
            var child = levelProgressBlocks.GetChild(index).GetComponent<Image>();
            // Stops any earlier pulse on this block, so repeated calls do not stack tweens.
            child.DOKill();
            var color = _normalColor;
            if (currentLv <= i) {
                color = _unlockColor;
                if (dict != null && dict.ContainsKey(i + 1)) {
                    color = _enchantColor;
                }

                if (nextProgressColor == _unlockColor && nextProgressImage == null) {
                    nextProgressColor = color == _unlockColor ? _normalColor : color;
                }

                if (nextProgressImage == null) {
                    nextProgressImage = child;
                }
            }

            child.color = color;

            i++;
        }

        if (nextProgressImage != null) {
            nextProgressImage.color = _unlockColor;
            // Loops without end, fading back and forth every half second until DOKill stops it in
            // a later call.
            nextProgressImage.DOColor(nextProgressColor, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    /// <summary>
    /// A null sprite hides the icon and keeps the previous sprite.
    /// </summary>
    public void SetPropertyLevelIcon(Sprite sprite) {
 
        if (sprite) {
            trainLevelShow.sprite = sprite;
        }

        trainLevelShow.gameObject.SetActive(sprite != null);
    }

    /// <summary>
    /// The sorted unlock levels are browsed from a base index plus the accumulated offset, clamped
    /// to the list. The base index is the first level above currentLv, or the last level when all
    /// are reached. E.g. levels 3, 6, 9 with currentLv 4 give base index 1; one left press gives
    /// index 0, level 3, shown as unlocked. The arrows disable at each end, and a card with no buff
    /// list leaves everything unchanged.
    /// </summary>
    public void SwitchEnchant(int offset) {
        if (BuffManager.Instance.CardBuffsDict.TryGetValue(selectingCard, out var enchantInfo)) {
            var enchantDict = new Dictionary<int, string>();
            foreach (var buffData in enchantInfo) {
                if (buffData.unlockLv == 0) {
                    continue;
                }
                enchantDict.Add(buffData.unlockLv, BuffManager.GetBuffByInfo(buffData.buffOvrdInfo).GetTranslatedInfo());
            }

            // When there are only level-0 entries, or none, shows the no-enchant texts and
            // disables both arrows.
            if (enchantDict.Count == 0) {
                levelUnlockText.text = LocalizationManager.GetTranslation("UI/TrainCamp/NoEnchant");
                levelDescText.text = LocalizationManager.GetTranslation("UI/TrainCamp/StayTuned");
                layoutLeftBtn.interactable = false;
                layoutRightBtn.interactable = false;
                return;
            }
            
            var enchantKeyArray = enchantDict.Keys.ToList();

            enchantKeyArray.Sort();
            var trainCampComp = PropManager.GetProp(selectingCard).GetComponent<LevelComponent>();
            var currentLv = trainCampComp.currentLv;
            var index = enchantKeyArray.FindIndex(t => t > currentLv);
            if (index == -1) {
                index = enchantKeyArray.Count - 1;
            }
            
            _enchantOffset += offset;
            index += _enchantOffset;

            if (index < 0) {
                index = 0;
            }

            if (index > enchantKeyArray.Count - 1) {
                index = enchantKeyArray.Count - 1;
            }
            
            layoutLeftBtn.interactable = index != 0;
            layoutRightBtn.interactable = index != enchantKeyArray.Count - 1;
            if (currentLv >= enchantKeyArray[index]) {
                levelUnlockText.text =
                    string.Format(LocalizationManager.GetTranslation("UI/TrainCamp/UnlockedEnchant"),enchantKeyArray[index]);
            }
            else {
                levelUnlockText.text =
                    string.Format(LocalizationManager.GetTranslation("UI/TrainCamp/UnlockEnchant"), enchantKeyArray[index]);
            }

            levelDescText.text = enchantDict[enchantKeyArray[index]];
        }
    }

    /// <summary>
    /// Each of the three tab methods shows one panel, disables its own button and enables the other
    /// two.
    /// </summary>
    void ShowCapacity() {
        enchantPanel.gameObject.SetActive(false);
        unlockPanel.gameObject.SetActive(false);
        capacityPanel.gameObject.SetActive(true);
        capacityBtn.interactable = false;
        intensifyBtn.interactable = true;
        unlockBtn.interactable = true;
    }

    void ShowIntensify() {
        capacityPanel.gameObject.SetActive(false);
        enchantPanel.gameObject.SetActive(true);
        unlockPanel.gameObject.SetActive(false);
        capacityBtn.interactable = true;
        intensifyBtn.interactable = false;
        unlockBtn.interactable = true;
    }

    void ShowUnLock() {
        unlockPanel.gameObject.SetActive(true);
        capacityPanel.gameObject.SetActive(false);
        enchantPanel.gameObject.SetActive(false);
        capacityBtn.interactable = true;
        unlockBtn.interactable = false;
        intensifyBtn.interactable = true;
    }

   
#endregion

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so re-enabling never registers them
    /// twice. The team label is refreshed from the stored team.
    /// </summary>
    private void OnEnable() {
        capacityBtn.onClick.AddListener(ShowCapacity);
        intensifyBtn.onClick.AddListener(ShowIntensify);
        unlockBtn.onClick.AddListener(ShowUnLock);
        layoutLeftBtn.onClick.AddListener(SwitchPreEnchant);
        layoutRightBtn.onClick.AddListener(SwitchNextEnchant);
        UpdateTeamCardType();
    }

    void SwitchPreEnchant() {
        SwitchEnchant(-1);
    }

    void SwitchNextEnchant() {
        SwitchEnchant(1);
    }

    private void OnDisable() {
        capacityBtn.onClick.RemoveAllListeners();
        intensifyBtn.onClick.RemoveAllListeners();
        unlockBtn.onClick.RemoveAllListeners();
        layoutLeftBtn.onClick.RemoveAllListeners();
        layoutRightBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Set only for card infos in the card style; read by Refresh.
    /// </summary>
    FCardTypeInfo _lastInfo;

    #region Tower

    public void ResetEnChantOffset() {
        _enchantOffset = 0;
    }
    #endregion
}
