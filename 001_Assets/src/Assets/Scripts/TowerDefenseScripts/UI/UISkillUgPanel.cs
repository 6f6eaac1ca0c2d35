/*
 * Shows the upgrade cards offered by an InfntSkillShelf, pausing the game while open and resuming
 * it when closed. RefreshPanel rebuilds one card per entry in the shelf's pickList and closes the
 * panel and removes the shelf once the list is empty. A per-shelf refreshCount limits paid rerolls
 * of single cards; after the limit, a treasure buff can keep rerolling available. Picking a card
 * plays a selection animation before the shelf handles the choice.
 */
using System;
using System.Linq;
using DG.Tweening;
using Framework;
using Framework.Factory;
using MEC;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

public class UISkillUgPanel : UIInteractivePanel {
    public static string path = "Assets/Prefabs/UI/TowerDefenseUI/UISkillUgPanel/UISkillUgPanel.prefab";

    [SerializeField] private float pickDuration = 2f;

    public RectTransform cards;
    public Button giveupBtn;

    /// <summary>
    /// The shelf whose offers are shown; set through RefreshPanel.
    /// </summary>
    private InfntSkillShelf skillShopp;
    /// <summary>
    /// Paid rerolls used on the current shelf; reset to 0 when a different shelf is shown.
    /// </summary>
    private int refreshCount;

    public override void OnActivate(params object[] objs) {
        base.OnActivate(objs);
        GameManager.Instance.GamePause("indiePanel");
        
        // The coin panel is shown only when a reroll is possible, either from the remaining
        // refresh count or from the treasure buff.
        if (GameManager.Instance.shopRefreshCount.Value > 0 && refreshCount < GameManager.Instance.shopRefreshCount.Value ||
            BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_allShopCoinRefresh)) {
            UIManager.Instance.UICoinPanel?.SetActive(true);
        }
    }

    protected override void OnDeactivateComplete() {
        base.OnDeactivateComplete();
        GameManager.Instance.GameResume(false, "indiePanel");
        // Stops coroutines tagged with this panel's game object.
        Timing.KillCoroutines(gameObject);

        UIManager.Instance.UICoinPanel?.SetActive(false);
    }

    void OnEnable() {
        DualKawaseBlurCommandBuffer.Register(gameObject);
    }

    void OnDisable() {
        DualKawaseBlurCommandBuffer.UnRegister(gameObject);
    }

    void Update() {
        // Any left click hides every card's enchant popup, the grandparent of enchantsContent.
        if (Input.GetMouseButtonDown(0)) {
            var skillCardInfos = cards.GetComponentsInChildren<SkillUgInfo>();
            foreach (var skillCardInfo in skillCardInfos) {
                skillCardInfo.enchantsContent.parent.parent.gameObject.SetActive(false);
            }
        }
    }

    public override void RefreshPanel(params object[] objs) {
        if (objs.Length > 0 && objs[0] is InfntSkillShelf) {
            if (skillShopp == null || (skillShopp != (objs[0] as InfntSkillShelf))) {
                refreshCount = 0;
            }

            skillShopp = objs[0] as InfntSkillShelf;
        }

        // A missing or inactive shelf closes the panel instead of drawing cards.
        if (skillShopp == null || !skillShopp.gameObject.activeInHierarchy) {
            if (bActive) {
                SetActive(false);
            }

            return;
        }


        // With no offers left, the interaction is ended, the panel closed and the shelf removed
        // from the build.
        if (skillShopp.pickList == null || skillShopp.pickList.Count <= 0) {
            if (skillShopp.bInteracting) {
                PlayerController.Instance.Interact(null);
            }

            if (bActive) {
                SetActive(false);
            }

            BuildManager.Instance.RemoveBuild(skillShopp.transform, false);

            return;
        }

        // Cards are pooled by index under cards; all are hidden first so leftovers from a longer
        // list stay hidden.
        cards.DeactivateAllChild();
        for (var i = 0; i < skillShopp.pickList.Count; i++) {
            var skillUpgrade = skillShopp.pickList[i];
            var skillUgInfo = SpawnFactory.EasyGet<SkillUgInfo>(i, cards);
            skillUgInfo.effectUIParticle.Stop();
            skillUgInfo.backEffectUIParticle.Stop();
            skillUgInfo.skillPrepBtn.SetupBtn(skillUpgrade.id);
            // Cleared before adding so repeated refreshes of a pooled card do not stack
            // ShowCurrentEnchant handlers.
            skillUgInfo.skillPrepBtn.OnClickEvent = null;
            skillUgInfo.skillPrepBtn.OnClickEvent += ShowCurrentEnchant;
            skillUgInfo.nameTxt.text = SkillManager.Instance.GetSkillById(skillUpgrade.id)
                .GetTranslatedUpgradeName(skillUpgrade.upgradeIndex);
            skillUgInfo.infoTxt.text = skillShopp.GetInfo(skillUgInfo.skillPrepBtn.transform);

            skillUgInfo.enchantsContent.DeactivateAllChild();
            for (var j = 0; j < SkillManager.Instance.SkillIdWithUpgradeNumDict[skillUpgrade.id].Length; j++) {
                var upgradeNumDig = SkillManager.Instance.SkillIdWithUpgradeNumDict[skillUpgrade.id][j];
                for (var k = 0; k < upgradeNumDig; k++) {
                    var enchantTxt = SpawnFactory.EasyGet<Text>(k, skillUgInfo.enchantsContent);
                    enchantTxt.text = SkillManager.Instance.GetSkillById(skillUpgrade.id).GetTranslatedUpgradeInfo(skillUpgrade.upgradeIndex);
                    enchantTxt.gameObject.SetActive(true);
                }
            }

            // The enchant list is rebuilt a frame later, once its new children exist.
            UpdateEx.NextFrameRun(() => LayoutRebuilder.ForceRebuildLayoutImmediate(skillUgInfo.enchantsContent.GetComponent<RectTransform>()));
            skillUgInfo.btn.gameObject.SetActive(true);
            skillShopp.GetPrice(skillUgInfo.transform);
            skillUgInfo.btn.interactable = true;
            // Reroll pricing: while refreshCount is below shopRefreshCount the shop price is
            // shown; otherwise the treasure buff's value is used; without either the button is
            // hidden. In both shown cases the button is enabled only if the player has enough
            // coin.
            if (GameManager.Instance.shopRefreshCount.Value > 0 && refreshCount < GameManager.Instance.shopRefreshCount.Value) {
                skillUgInfo.refreshBtn.gameObject.SetActive(true);
                skillUgInfo.refreshBtn.transform.GetChild(0).GetComponentInChildren<Text>().text =
                    GameManager.Instance.shopRefreshPrice.Value.ToString();
                skillUgInfo.refreshBtn.GetComponent<Button>().interactable =
                    PlayerController.Instance.Coin.Value >= GameManager.Instance.shopRefreshPrice.Value;
            } else if (BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_allShopCoinRefresh)) {
                skillUgInfo.refreshBtn.gameObject.SetActive(true);
                skillUgInfo.refreshBtn.transform.GetChild(0).GetComponentInChildren<Text>().text =
                    BuffManager.Instance.BuffDict[EBuffId.tcbf_allShopCoinRefresh].val.ToString();
                skillUgInfo.refreshBtn.GetComponent<Button>().interactable =
                    PlayerController.Instance.Coin.Value >= BuffManager.Instance.BuffDict[EBuffId.tcbf_allShopCoinRefresh].val;
            }
            else {
                skillUgInfo.refreshBtn.gameObject.SetActive(false);
            }

            skillUgInfo.gameObject.SetActive(true);
        }
    }

    public void GiveUp() {
        // Ignored once a card has been selected.
        if (isSelected) return;
        if (skillShopp) {
            skillShopp.EndInteract();
            BuildManager.Instance.RemoveBuild(skillShopp.transform, false);
        }
    }

    public void Interact(Transform btn) {
        if (isSelected) return;
        btn.GetComponent<Button>().interactable = false;
        // With a positive pickDuration, the card's particles play, the sequence waits pickDuration
        // seconds, and then the particles stop. With zero, no extra step is added. The shelf
        // handles the chosen button after the animation.
        ShowSelectAnimation(btn.parent, pickDuration > 0f ? (seq, _) => {
            var cardInfo = btn.parent.GetComponent<SkillUgInfo>();
            cardInfo.effectUIParticle.Play();
            cardInfo.backEffectUIParticle.Play();
            seq.AppendInterval(pickDuration);
            seq.AppendCallback(() => {
                cardInfo.effectUIParticle.Stop();
                cardInfo.backEffectUIParticle.Stop();
            });
        } : null, () => { skillShopp.OnInteract(btn); });
    }

    public void ShowCurrentEnchant(Transform btn) {
        btn.GetComponentInParent<SkillUgInfo>().enchantsContent.parent.parent.gameObject.SetActive(true);
    }

    public void RefreshCard(Transform btn) {
        if (isSelected) return;
        // A card's sibling index under cards matches its index in pickList.
        var curUgSkill = skillShopp.pickList[btn.parent.GetSiblingIndex()];
        var newUgSkill = skillShopp.GetSkillUpgrades(1).RandomItem();
        // Up to five redraws try to avoid the same skill and upgrade index; after six draws in
        // total a duplicate can still remain.
        for (int i = 0; newUgSkill.id == curUgSkill.id && newUgSkill.upgradeIndex == curUgSkill.upgradeIndex && i < 5; i++) {
            newUgSkill = skillShopp.GetSkillUpgrades(1).RandomItem();
        }

        skillShopp.pickList[btn.parent.GetSiblingIndex()] = newUgSkill;
        // The price uses the count from before this reroll; the increment after it moves later
        // rerolls toward the limit checked in RefreshPanel.
        var price = GameManager.Instance.ShopRefreshPriceAfter(refreshCount);
        refreshCount++;
        PlayerController.Instance.CostCoin(price);
        RefreshPanel(skillShopp);
    }
}
