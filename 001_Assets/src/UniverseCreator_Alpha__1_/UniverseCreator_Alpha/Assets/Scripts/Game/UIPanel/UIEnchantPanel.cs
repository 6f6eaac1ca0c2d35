/*
 * Shows the choices held by an EnchantShop as cards and lets the player pick one, reroll a single
 * card for coins, or give the shop up. Each choice pairs a card id with a buff. RefreshPanel
 * rebuilds every card from the shop's pickList. It closes the panel when there is no shop or fewer
 * than two picks. RefreshCard swaps one pickList entry, charges coins and calls RefreshPanel
 * again, so the panel always mirrors pickList. Interact plays a selection sequence and then passes
 * the chosen card's transform to the shop's OnInteract. The game stays paused under the
 * "indiePanel" key from activation until deactivation completes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Framework.Factory;
using Framework.ObjectPool;
using DG.Tweening;
using MEC;

public class UIEnchantPanel : UIInteractivePanel
{
    new public static string path = "Assets/Prefabs/UI/TowerDefenseUI/UIEnchantPanel/UIEnchantPanel.prefab";
    /// <summary>
    /// Seconds the chosen card's particles play inside the selection sequence. A value of zero or
    /// less passes null, so that stage is skipped.
    /// </summary>
    [SerializeField]
    private float pickCardDuration = 2;
    public RectTransform cards;
    public Button giveupBtn;

    private EnchantShop enchantShop;

    /// <summary>
    /// Rerolls already spent at the current shop. It is compared with shopRefreshCount to decide
    /// whether the paid refresh button shows, and it prices the next reroll. It goes back to 0 only
    /// when RefreshPanel receives a different EnchantShop.
    /// </summary>
    private int refreshCount;

    private void OnEnable()
    {
        Debug.Log("UIEnchantPanel OnEnable");
        // Adds this panel to the blur effect while enabled. OnDisable removes it again.
        DualKawaseBlurCommandBuffer.Register(this.gameObject);
    }

    private void OnDisable()
    {
        DualKawaseBlurCommandBuffer.UnRegister(this.gameObject);
    }

    public override void OnActivate(params object[] objs)
    {
        Debug.Log("UIEnchantPanel OnActivate");
        base.OnActivate(objs);
        // The pause key must match the GameResume call in OnDeactivateComplete, or the game stays
        // paused after the panel closes.
        GameManager.Instance.GamePause("indiePanel");
        // Shows the coin panel under the same two conditions that show a card's refresh button.
        // Either rerolls remain (shopRefreshCount is positive and refreshCount is below it), or
        // the player owns the tcbf_allShopCoinRefresh treasure buff.
        if(GameManager.Instance.shopRefreshCount.Value > 0 && refreshCount < GameManager.Instance.shopRefreshCount.Value ||
            BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_allShopCoinRefresh))
            UIManager.Instance.UICoinPanel?.SetActive(true);
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        GameManager.Instance.GameResume(false, "indiePanel");
        // Stops coroutines bound to this gameObject so none keeps running after the panel closes.
        Timing.KillCoroutines(this.gameObject);
        UIManager.Instance.UICoinPanel?.SetActive(false);
    }

    private void Update()
    {
        // Any left click hides the enchant-list popup on every card. ShowCurrentEnchant opens the
        // same object, the grandparent of enchantsContent.
        if (Input.GetMouseButtonDown(0))
        {
            foreach (var i in cards.GetComponentsInChildren<EnchantCardInfo>())
                i.enchantsContent.parent.parent.gameObject.SetActive(false);
        }
    }

    public override void RefreshPanel(params object[] objs)
    {
        Debug.Log("UIEnchantPanel RefreshPanel");
        // With no arguments, the panel only checks whether its shop is gone or inactive and closes
        // if so. Otherwise it leaves the cards as they are.
        if (objs.Length == 0)
        {
            if (!enchantShop || !enchantShop.gameObject.activeInHierarchy)
            {
                Debug.Log("UIEnchantPanel bActive " + this.bActive + " 1");
                if (this.bActive)
                    this.SetActive(false);
            }
            return;
        }
        if(objs[0] is EnchantShop) {
            // A different shop resets the reroll count. Passing the same shop again, as
            // RefreshCard does, keeps the count.
            if(enchantShop == null || enchantShop != (objs[0] as EnchantShop)) {
                refreshCount = 0;
            }

            enchantShop = objs[0] as EnchantShop;
        }

        // With fewer than two picks there is nothing to choose. If the shop is still interacting,
        // PlayerController.Interact is called before the panel closes.
        if (enchantShop == null || enchantShop.pickList == null || enchantShop.pickList.Count <= 1) {
            if (enchantShop && enchantShop.bInteracting)
                PlayerController.Instance.Interact();
            Debug.Log("UIEnchantPanel bActive " + this.bActive + " 2");
            if (this.bActive)
                this.SetActive(false);
            return;
        }
        
        // Card objects are reused. All are deactivated, fetched again by index i, and each is
        // re-enabled at the end of its loop pass.
        cards.DeactivateAllChild();
        for(int i = 0; i < enchantShop.pickList.Count; ++i)
        {
            var pickInfo = enchantShop.pickList[i];

            var enchant = SpawnFactory.EasyGet<EnchantCardInfo>(i,cards);
            enchant.effectUIParticle.Stop();
            enchant.backEffectUIParticle.Stop();
            enchant.buildPrepBtn.SetupBtn(pickInfo.cardInfo.id);
            // Clearing the event before subscribing stops a reused card from collecting several
            // ShowCurrentEnchant handlers.
            enchant.buildPrepBtn.OnClickEvent = null;
            enchant.buildPrepBtn.OnClickEvent += ShowCurrentEnchant;
            enchant.nameTxt.text = BuffManager.GetBuffByInfo(pickInfo.buffInfo).GetTranslatedName();
            enchant.infoTxt.text = BuffManager.GetBuffByInfo(pickInfo.buffInfo).GetTranslatedInfo();
            enchant.infoTxt.GetComponent<ScrollableText>().ScrollToTop();

            enchant.enchantsContent.DeactivateAllChild();

            // Lists the buffs the card type already carries, one reused Text per buff, each with
            // that buff's icon.
            var currentEnchants = BuildManager.Instance.GetCardTypeInfo(pickInfo.cardInfo.id).buffInfos.ToList();
            for(int ind = 0; ind < currentEnchants.Count; ++ind)
            {
                var item = currentEnchants[ind];
                var txt = SpawnFactory.EasyGet<Text>(ind, enchant.enchantsContent);
                txt.text = BuffManager.GetBuffByInfo(item).GetTranslatedInfo();
                txt.transform.Find("icon").GetComponent<Image>().sprite = BuffManager.Instance.GetBuffById(item.id).icon;
                txt.gameObject.SetActive(true);
            }

            // The layout of the enchant list is rebuilt one frame later, after the freshly
            // activated texts exist.
            UpdateEx.NextFrameRun(() => {
                LayoutRebuilder.ForceRebuildLayoutImmediate(enchant.enchantsContent.GetComponent<RectTransform>());
            });

            enchant.btn.gameObject.SetActive(true);
            // The price comes from the shop for this card's transform. priceText and priceImg are
            // toggled opposite to each other on whether the price is above zero.
            var price = enchantShop.GetPrice(enchant.transform);
            enchant.priceText.gameObject.SetActive(price <= 0);
            enchant.priceImg.gameObject.SetActive(price > 0);
            enchant.btn.interactable = true;
            enchant.priceText.text = price.ToString();

            // The refresh button shows at the base shopRefreshPrice while rerolls remain.
            // Otherwise it shows at the treasure buff's val if that buff is owned, and is hidden
            // if neither holds. It is clickable only when coins reach the shown figure.
            if (GameManager.Instance.shopRefreshCount.Value > 0 && refreshCount < GameManager.Instance.shopRefreshCount.Value)
            {
                enchant.refreshBtn.gameObject.SetActive(true);
                enchant.refreshBtn.transform.GetChild(0).GetComponentInChildren<Text>().text = GameManager.Instance.shopRefreshPrice.Value.ToString();
                enchant.refreshBtn.GetComponent<Button>().interactable = PlayerController.Instance.Coin.Value >= GameManager.Instance.shopRefreshPrice.Value;
            }
            else if (BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_allShopCoinRefresh))
            {
                enchant.refreshBtn.gameObject.SetActive(true);
                enchant.refreshBtn.transform.GetChild(0).GetComponentInChildren<Text>().text = BuffManager.Instance.BuffDict[EBuffId.tcbf_allShopCoinRefresh].val.ToString();
                enchant.refreshBtn.GetComponent<Button>().interactable = PlayerController.Instance.Coin.Value >= BuffManager.Instance.BuffDict[EBuffId.tcbf_allShopCoinRefresh].val;
            }
            else {
                enchant.refreshBtn.gameObject.SetActive(false);
            }

            enchant.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Ignored once a card has been selected. Otherwise it ends the shop interaction and then
    /// removes the shop's build.
    /// </summary>
    public void GiveUp()
    {
        if (isSelected)
            return;
        if (enchantShop)
        {
            enchantShop.EndInteract();
            BuildManager.Instance.RemoveBuild(enchantShop.transform);
        }
    }

    public void Interact(Transform btn) {
        Debug.Log("UIEnchantPanel Interact");
        if (isSelected)
        {
            Debug.Log("UIEnchantPanel Interact isSelected false");
            return;
        }

        // The clicked button is disabled at once so repeat clicks cannot start a second selection.
        btn.GetComponent<Button>().interactable = false;

        // The card's sibling index is its pickList index. If the list has shrunk below it, the
        // choice is dropped and the panel closes.
        if (enchantShop == null || enchantShop.pickList == null || enchantShop.pickList.Count <= btn.parent.GetSiblingIndex()) {
            Debug.LogWarning("picklist is deleted somewhere before chose, " +
                $"and enchantshop is null:{enchantShop == null}");
            if(enchantShop && enchantShop.bInteracting)
                PlayerController.Instance.Interact();
            if(this.bActive)
                this.SetActive(false);
            return;
        }

        // The middle callback adds the particle stage to the selection sequence: play, wait
        // pickCardDuration, stop. The last callback hands the chosen card to the shop.
        ShowSelectAnimation(btn.parent, pickCardDuration <= 0 ? null : (seq, _) => {
            var cardInfo = btn.parent.GetComponent<EnchantCardInfo>();
            cardInfo.effectUIParticle.Play();
            cardInfo.backEffectUIParticle.Play();
            seq.AppendInterval(pickCardDuration);
            seq.AppendCallback(() => {
                cardInfo.effectUIParticle.Stop();
                cardInfo.backEffectUIParticle.Stop();
            });
        }, () => {
            enchantShop.OnInteract(btn.parent);
        });
    }

    /// <summary>
    /// Opens the chosen card's popup listing the enchants it already has. The next left click,
    /// handled in Update, hides it again.
    /// </summary>
    public void ShowCurrentEnchant(Transform btn) {
        btn.GetComponentInParent<EnchantCardInfo>().enchantsContent.parent.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Uses the card's sibling index as the pickList slot. GetEnchant receives (0,1) when
    /// ugChoiceNum is above 0 and (1,0) otherwise. It redraws up to 5 more times while both the
    /// card id and the buff id match the old entry, so a repeat can still result.
    /// </summary>
    public void RefreshCard(Transform btn) {
        if (isSelected) return;
        
        var oldCardData = enchantShop.pickList[btn.parent.GetSiblingIndex()];
        var newCardData = enchantShop.GetEnchant(enchantShop.ugChoiceNum > 0 ? 0 : 1, enchantShop.ugChoiceNum > 0 ? 1 : 0).RandomItem();

        for (int i = 0; newCardData.cardInfo.id == oldCardData.cardInfo.id && newCardData.buffInfo.id == oldCardData.buffInfo.id && i < 5; ++i)
        {
            newCardData = enchantShop.GetEnchant(enchantShop.ugChoiceNum > 0 ? 0 : 1, enchantShop.ugChoiceNum > 0 ? 1 : 0).RandomItem();
        }

        enchantShop.pickList[btn.parent.GetSiblingIndex()] = newCardData;

        // The price is read before the increment: the first reroll costs ShopRefreshPriceAfter(0)
        // and the second ShopRefreshPriceAfter(1).
        var price = GameManager.Instance.ShopRefreshPriceAfter(refreshCount);
        refreshCount++;
        PlayerController.Instance.CostCoin(price);

        RefreshPanel(enchantShop);
    }
}
