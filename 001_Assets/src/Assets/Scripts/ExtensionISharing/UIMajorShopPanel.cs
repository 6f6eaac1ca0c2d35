/*
 * Shows a shop's offered cards in slots and lets the player take one card, sometimes with a free
 * bonus card. The player can also spend coins to reroll one slot, give up the shop or open a
 * card's details. RefreshPanel is the single render path: it takes a MajorShop, whose pickList it
 * adopts, or a bare card list. PickCard, RefreshCard and the pick animation's completion call it
 * again after changing state. A card button's parent is its slot, and that slot's sibling index in
 * cardContainer is its index into pickList.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MEC;


public class UIMajorShopPanel : UIInteractivePanel
{
    public static string path = "Assets/Prefabs/UI/UIMajorShopPanel.prefab";

    /// <summary>
    /// Indexed by the card prop's rarity cast to int, so the list needs one sprite per rarity value
    /// in enum order.
    /// </summary>
    public List<Sprite> carBgImgList = new List<Sprite>();

    protected MajorShop majorShop;

    protected List<FCardInfo> pickList;

    [SerializeField]
    private Transform cardContainer;

    /// <summary>
    /// Rerolls used at the current shop; RefreshPanel resets it to 0 whenever a different MajorShop
    /// is passed in.
    /// </summary>
    private int refreshCount;

    /// <summary>
    /// A value of 0 or less skips the flying-card animation in PickCard.
    /// </summary>
    [SerializeField]
    float pickCardDuration = 0.5f;

    protected Sprite questionMark;

    protected Text title;

    /// <summary>
    /// Caches the placeholder sprite and title text once, pauses the game under the "indiePanel"
    /// key, and shows the coin panel if a paid reroll is possible by count or through the
    /// shop-refresh treasure buff.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        if (!questionMark)
        {
            questionMark = transform.GetChild(2).GetChild(0).FindDeepChild("btnImg").GetComponent<Image>().sprite;
        }

        if (title == null)
        {
            title = transform.Find("Title").GetComponentInChildren<Text>(true);
        }

        base.OnActivate(objs);

        GameManager.Instance.GamePause("indiePanel");

        int MaxRefreshCount = GameManager.Instance.shopRefreshCount.Value;
        bool anotherPath = BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_allShopCoinRefresh);
        if ((MaxRefreshCount > 0 && refreshCount < MaxRefreshCount) || anotherPath)
        {
            UIManager.Instance.UICoinPanel?.SetActive(true);
        }
    }

    /// <summary>
    /// Undoes OnActivate: resumes under the same key, stops MEC coroutines tied to this GameObject
    /// and hides the coin panel.
    /// </summary>
    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        
        GameManager.Instance.GameResume(false, "indiePanel");

        Timing.KillCoroutines(gameObject);

        // 关闭金钱显示
        UIManager.Instance.UICoinPanel?.SetActive(false);
    }

    private void OnEnable()
    {
        DualKawaseBlurCommandBuffer.Register(gameObject);
    }

    private void OnDisable()
    {
        DualKawaseBlurCommandBuffer.UnRegister(gameObject);
    }

    /// <summary>
    /// With no arguments it only closes the panel, and only when the shop is gone or inactive. A
    /// card list argument replaces pickList but keeps the current majorShop.
    /// </summary>
    public override void RefreshPanel(params object[] objs)
    {
        if(objs.Length == 0)
        {
            if(!majorShop || !majorShop.gameObject.activeInHierarchy)
            {
                if(bActive) SetActive(false);
            }
            return;
        }

        if(objs[0] is MajorShop)
        {
            if((majorShop == null || majorShop != objs[0] as MajorShop))
            {
                // init shop
                refreshCount = 0;
            }
            majorShop = objs[0] as MajorShop;
            pickList = majorShop.pickList;
        }
        else if(objs[0] is List<FCardInfo>)
        {
            pickList = objs[0] as List<FCardInfo>;
        }

        // Fewer than two cards is treated as nothing to offer: any shop interaction is ended and
        // the panel closes.
        if (pickList == null || pickList.Count <= 1)
        {
            // 有值的地方懒得调，statement coverage即可debug
            if (majorShop && majorShop.bInteracting)
            {
                PlayerController.Instance.Interact(null);
            }
            if (bActive) SetActive(false);
            return;
        }

        if(majorShop == null)
        {
            title.text = PropManager.GetProp(EPropId.itr_majorBdShop).GetTranslatedName();
        }
        else
        {
            string teamName = I2.Loc.LocalizationManager.GetTranslation(
                string.Format("{0}/{1}", ETranslateType.ETeamId, majorShop.exclusiveTeam));
            // The shop prop's translated name is used as a format string, with the team name
            // filling its {0}.
            title.text = string.Format(majorShop.GetComponent<Prop>().GetTranslatedName(), teamName);
        }

        var canGiveUp = majorShop != null && majorShop.canGiveUp;
        transform.FindDeepChild("giveupBtn").gameObject.SetActive(canGiveUp);

        // 显示随机点出来的卡片信息
        cardContainer.DeactivateAllChild();
        // Slots are reused and cloned from the first slot when more are needed. Each slot's
        // children are read by fixed index, so the slot prefab's child order must match these
        // indices.
        for (int i = 0; i < pickList.Count; i++)
        {
            if (cardContainer.childCount == i)
            {
                GameManager.Instance.Spawn(cardContainer.GetChild(0).gameObject, cardContainer);
            }

            // 卡框
            Transform card = cardContainer.GetChild(i);
            // 卡名
            Transform tfName = card.GetChild(0);
            // 卡数目
            Transform tfNum = card.GetChild(1);
            // 卡按钮
            Transform tfBtn = card.GetChild(2);
            // 卡价
            Transform tfPrice = card.GetChild(4);
            // 展示空间信息
            Transform tfSpace = card.GetChild(6);
            // Sim信息展示卡
            Text tfSim = card.GetChild(7).FindDeepChild("info").GetComponent<Text>();
            // 选择区域
            Transform flexGroup = card.GetChild(8);
            // 刷新按钮
            Transform refreshBtn = card.GetChild(9);
            // 赠送标记
            Transform bonusTag = card.GetChild(10);
            // 新卡标记
            Transform newMark = card.GetChild(11);
            int MaxRefreshCount = GameManager.Instance.shopRefreshCount.Value;
            // && binds tighter than ||, so the bonus is muted either for an infinity mission at a
            // shop with the mute flag, or for any encounter mission while thisAdvance is below 3,
            // shop or not.
            bool mute = majorShop != null && majorShop.mutePublicCardBonusForIfnt && GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity
                || GameManager.Instance.SceneManager_TD.MissionType == EMissionType.encounter
                && GameManager.Instance.SceneManager_TD.thisAdvance < 3;
            var hasBonus = majorShop != null && majorShop.hasPublicCardBonus && !mute;   
            // 基础属性
            Transform atkArea = card.GetChild(12);
            Transform atkSpdArea = card.GetChild(13);
            Transform hpArea = card.GetChild(14);
            Transform rangeArea = card.GetChild(15);

            card.gameObject.SetActive(true);
            flexGroup.GetChild(0).gameObject.SetActive(true);

            flexGroup.GetComponentInChildren<Button>().interactable = true;

            // 赠送就隐藏最后一张卡的选择区域，同时显示赠送标记
            if (hasBonus && i == pickList.Count - 1)
            {
                // With a bonus, the last card is the gift: it has no pick area and no reroll
                // button, and it is added to the deck by PickCard along with the chosen card.
                flexGroup.gameObject.SetActive(false);
                bonusTag.gameObject.SetActive(true);
            }
            else
            {
                flexGroup.gameObject.SetActive(true);
                bonusTag.gameObject.SetActive(false);
            }
            
            // Count-limited rerolls take precedence; the treasure buff path below only applies
            // when none remain. In both cases the button is clickable only if coins cover the
            // shown price.
            if (MaxRefreshCount > 0 && refreshCount < MaxRefreshCount)
            {
                if (!hasBonus || i < pickList.Count - 1)
                {
                    refreshBtn.gameObject.SetActive(true);
                    // 刷新按钮文字
                    int price = GameManager.Instance.shopRefreshPrice.Value;
                    refreshBtn.transform.GetChild(0).GetComponentInChildren<Text>().text = price.ToString();
                    refreshBtn.GetComponent<Button>().interactable = PlayerController.Instance.Coin.Value >= price;
                }
                else
                    refreshBtn.gameObject.SetActive(false);
            }
            else if (BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_allShopCoinRefresh))
            {
                if (!hasBonus || i < pickList.Count - 1)
                {
                    refreshBtn.gameObject.SetActive(true);
                    // Under the buff, the shown price is the buff's value.
                    float price = BuffManager.Instance.BuffDict[EBuffId.tcbf_allShopCoinRefresh].val;
                    refreshBtn.transform.GetChild(0).GetComponentInChildren<Text>().text = price.ToString();
                    refreshBtn.GetComponent<Button>().interactable = PlayerController.Instance.Coin.Value >= price;
                }
                else
                    refreshBtn.gameObject.SetActive(false);
            }
            else
            {
                refreshBtn.gameObject.SetActive(false);
            }

            if (pickList[i] != null)
            {
                Prop pp = PropManager.GetProp(pickList[i].id);

                // 背景图
                card.GetComponent<Image>().sprite = carBgImgList[(int)pp.rarity];
                // 卡按钮
                tfBtn.GetComponent<BuildPrepBtn>().SetupBtn(pickList[i]);
                // 卡价格
                tfPrice.GetComponentInChildren<Text>().text = pp.GetPrice().ToString();
                // 空间预览卡
                Image imgSpace = tfSpace.GetComponent<Image>();
                imgSpace.sprite = BuildManager.Instance.SpaceSpriteDict[pp.GetComponent<Building>().space];
                // The preview image is sized to its sprite's pixel size divided by 2.6, e.g. a
                // 260×130 sprite gives 100×50.
                imgSpace.GetComponent<RectTransform>().sizeDelta = imgSpace.sprite.rect.size / 2.6f;
                // 卡名字
                tfName.GetComponent<Text>().text = pp.GetTranslatedName();
                // 卡数目
                tfNum.GetComponent<Text>().text = string.Format("{0}", pickList[i].GetMaxNum());
                if (hasBonus && i == pickList.Count - 1)
                {
                    tfNum.GetComponent<Text>().text = string.Format("{0}", pickList[i].GetMaxNum());
                }
                // 卡sim
                tfSim.GetComponent<Text>().text = pp.GetTranslatedInfoSim();
                tfSim.GetComponent<ScrollableText>().ScrollToTop();
                // 刷新Content Size Fitter
                tfSim.transform.parent.GetComponent<ContentSizeFitter>().enabled = false;
                // Turning the fitter off and on makes it resize to the new text.
                tfSim.transform.parent.GetComponent<ContentSizeFitter>().enabled = true;

                // 关联道具
                LevelComponent lcomp = pp.GetComponent<LevelComponent>();
                // When the prop itself has no level data, stats come from the first related prop
                // that has any.
                if ((lcomp == null || lcomp.levelInfos.Count <= 0))
                {
                    foreach (var proopId in pp.relatedProp)
                    {
                        if (PropManager.GetProp(proopId).GetComponent<LevelComponent>()
                                && PropManager.GetProp(proopId).GetComponent<LevelComponent>().levelInfos.Count > 0)
                        {
                            lcomp = PropManager.GetProp(proopId).GetComponent<LevelComponent>();
                            break;
                        }
                    }
                }
                
                string _atk = "-";
                string _atkSpd = "-";
                string _hp = "-";
                string _range = "-";
                
                if (lcomp && lcomp.levelInfos.Count > 0)
                {
                    // A negative current level is read as level 0.
                    var _lv = Mathf.Max(lcomp.currentLv, 0);
                    _atk = lcomp.levelInfos[_lv].baseAtk.ToString();
                    _atkSpd = lcomp.levelInfos[_lv].baseAtkSpd.ToString();
                    _hp = lcomp.levelInfos[_lv].maxHp.ToString();
                }

                // Ranges of 2 or less stay shown as "-".
                if (pp.GetRange() > 2)
                {
                    _range = pp.GetRange().ToString();
                }
                
                atkArea.GetComponentInChildren<Text>().text = _atk;
                atkSpdArea.GetComponentInChildren<Text>().text = _atkSpd;
                hpArea.GetComponentInChildren<Text>().text = _hp;
                rangeArea.GetComponentInChildren<Text>().text = _range;                
                
                // 新卡标记
                newMark.gameObject.SetActive(BuildManager.Instance.AllCards.Find(c => c.id == pp.id) == null &&
                                                 !GameManager.Instance.usedCard.Collection.Contains(pp.id));
            }
            else
            {
                // A null entry shows a question-mark button with its level, cost, space and new
                // marks hidden.
                tfBtn.GetComponent<Image>().sprite = tfBtn.GetComponent<BuildPrepBtn>().optImgList[0];
                tfBtn.FindDeepChild("btnImg").GetComponent<Image>().sprite = questionMark;
                tfBtn.FindDeepChild("lv").gameObject.SetActive(false);
                tfBtn.FindDeepChild("cost").gameObject.SetActive(false);
                tfBtn.FindDeepChild("space").gameObject.SetActive(false);
                tfBtn.FindDeepChild("newMark").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The card is added to the deck before the animation starts; the shop is notified only when
    /// the animation completes.
    /// </summary>
    public void PickCard(Transform btn)
    {
        // 等待动画结束
        if (isSelected) return;

        btn.GetComponent<Button>().interactable = false;

        // The slot index has no matching card, so the pick is abandoned and the panel closes as in
        // RefreshPanel.
        if (pickList == null || pickList.Count <= btn.parent.GetSiblingIndex())
        {
            Debug.LogWarning("picklist is deleted somewhere before chose, " + 
                $"and majorshop is null:{majorShop == null}");
            // 有值的地方懒得调，statement coverage即可debug
            if (majorShop && majorShop.bInteracting)
            {
                PlayerController.Instance.Interact(null);
            }
            if (bActive) SetActive(false);
            return;
        }

        // 获取选择 以及相应逻辑
        FCardInfo chosenCard = pickList[btn.parent.GetSiblingIndex()];

        SceneManagerTowerDefense sceneManager = GameManager.Instance.SceneManager_TD;
        BuildManager buildManager = BuildManager.Instance;

        // Adds the card with a count of GetMaxNum(); the bonus card, if any, is added the same way
        // using the last list entry.
        sceneManager.AddCardToDeck(chosenCard, 0, chosenCard.GetMaxNum());
        bool mute = majorShop != null && majorShop.mutePublicCardBonusForIfnt && GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity
                || GameManager.Instance.SceneManager_TD.MissionType == EMissionType.encounter
                && GameManager.Instance.SceneManager_TD.thisAdvance < 3;
        
        if (majorShop != null && majorShop.hasPublicCardBonus && !mute)
            sceneManager.AddCardToDeck(pickList.Last(), 0, pickList.Last().GetMaxNum());

        ShowSelectAnimation(btn.parent, pickCardDuration <= 0 ? null : new System.Action<Sequence, float>((seq, _) =>
        {
            List<Transform> cardList = new List<Transform>();
            var btnComp = btn.parent.GetComponentInChildren<BuildPrepBtn>();
            btn.parent.gameObject.SetActive(false);
            // Bonus copies take the first indices, so they spawn nearest the slot and start moving
            // first.
            int bonusCount = majorShop != null && majorShop.hasPublicCardBonus && !mute ? pickList.Last().GetMaxNum() : 0;
            for (int i = 0; i < chosenCard.GetMaxNum() + bonusCount; i++)
            {
                Transform trans = GameManager.Instance.Spawn(btnComp.gameObject, btnComp.transform.position, transform.parent);
                
                if (i < bonusCount)
                {
                    trans.GetComponent<BuildPrepBtn>().SetupBtn(pickList.Last());
                }
                else
                {
                    trans.GetComponent<BuildPrepBtn>().SetupBtn(chosenCard);
                }
                
                // Copies are spread one world unit apart to the left, and each later copy starts
                // 0.01 s later.
                trans.transform.position = btnComp.transform.position + Vector3.left * i;
                trans.localScale = Vector2.one;

                // Copies fly to the build panel's y and to 0.8 times its x while shrinking to
                // zero. SetUpdate(true) runs the tweens on unscaled time, and the transform id
                // lets DOTween.Kill(transform) stop them all at once.
                trans.DOMoveX(UIManager.Instance.UIBuildPanel.transform.position.x * 0.8f, pickCardDuration)
                    .SetDelay(i * 0.01f + pickCardDuration * 0.1f).SetEase(Ease.OutSine)
                    .SetId(transform).SetUpdate(true);

                trans.DOMoveY(UIManager.Instance.UIBuildPanel.transform.position.y, pickCardDuration)
                    .SetDelay(i * 0.01f + pickCardDuration * 0.1f).SetEase(Ease.InSine)
                    .SetId(transform).SetUpdate(true);

                trans.DOScale(Vector2.zero, pickCardDuration)
                    .SetDelay(i * 0.01f + pickCardDuration * 0.1f).SetEase(Ease.InSine)
                    .SetId(transform).SetUpdate(true);

                cardList.Add(trans);
            }

            // After 1.1 times the duration, any tweens still running are killed and every copy is
            // despawned.
            seq.AppendInterval(pickCardDuration * 1.1f);
            seq.AppendCallback(() =>
            {
                DOTween.Kill(transform);
                cardList.ForEach(c => GameManager.Instance.Despawn(c));
            });
        }), () =>
        {
            // On completion the shop handles the pick, or the panel closes if there is no shop.
            // The slot is then shown again and the panel re-rendered.
            if (majorShop)
                majorShop.OnInteract(btn);
            else
            {
                SetActive(false);
            }
            btn.parent.gameObject.SetActive(true);

            RefreshPanel(majorShop);
        });
    }

    /// <summary>
    /// Rerolls only the clicked slot and only at a MajorShop; at most six draws are made to avoid
    /// repeating the old card's id.
    /// </summary>
    public void RefreshCard(Transform btn)
    {
        if (isSelected || majorShop == null) return;

        // The charge is computed from the reroll count before it is incremented.
        int price = GameManager.Instance.ShopRefreshPriceAfter(refreshCount);

        FCardInfo refreshedCard = pickList[btn.parent.GetSiblingIndex()];
        FCardInfo newCard = majorShop.GetCardsByWaveRarity(1).First();
        for (int i = 0; newCard.id == refreshedCard.id && i < 5; i++)
        {
            newCard = majorShop.GetCardsByWaveRarity(1).First();
        }
        pickList[btn.parent.GetSiblingIndex()] = newCard;
        refreshCount++;
        // 扣钱
        PlayerController.Instance.CostCoin(price);
        RefreshPanel(majorShop);
    }

    /// <summary>
    /// Ends the interaction and removes the shop building from the map; without a shop it does
    /// nothing.
    /// </summary>
    public void GiveUpCard()
    {
        if (isSelected) return;

        if (majorShop)
        {
            majorShop.EndInteract();
            BuildManager.Instance.RemoveBuild(majorShop.transform, false);
        }
    }

    /// <summary>
    /// Opens the detail panel for the card in the clicked button's slot.
    /// </summary>
    public void OpenDetail(Transform btn)
    {
        FCardInfo chosenCard = pickList[btn.parent.GetSiblingIndex()];
        UIManager.Instance.UICardDetailPanel.SetActive(true, chosenCard);
    }
}
