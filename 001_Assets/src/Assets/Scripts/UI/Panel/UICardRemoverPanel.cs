/*
 * Shows a list of cards from a MajorMinorRemover shop, lets the player inspect one card at a time,
 * and hands the chosen card back to the shop. RefreshPanel stores the shop and its pickList, fills
 * the card buttons and selects the first card. Each button click goes to SetupCardDetail, which
 * moves the outline and fills in the stats and price. Opening the panel pauses the game under the
 * "indiePanel" key, and closing it resumes under the same key.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;

public class UICardRemoverPanel : UIInteractivePanel
{
    public static string path = "Assets/Prefabs/UI/UICardRemoverPanel.prefab";

    /// <summary>
    /// Set only when RefreshPanel receives a MajorMinorRemover. Later calls without one keep using
    /// the stored shop and pickList.
    /// </summary>
    protected MajorMinorRemover removerShop;
    protected List<FCardTypeInfo> pickList;
    protected Transform interactingCardBtn;
    public Transform cardContainer;
    public Transform cardDetail;
    public Text detailMaxNumTxt;
    public Text damageTxt;
    public Text dpsTxt;
    public Text killTxt;
    public Text numTxt;
    public Text removeMaxNumTxt;

    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);

        GameManager.Instance.GamePause("indiePanel");

        if (removerShop)
            // 打开金币面板
            UIManager.Instance.UICoinPanel?.SetActive(true);
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();

        GameManager.Instance.GameResume(false, "indiePanel");

        Timing.KillCoroutines(gameObject);

        if (removerShop)
            // 关闭金币面板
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

    public override void RefreshPanel(params object[] objs)
    {
        // A call with no arguments is only a check: the panel closes itself if its shop is gone or
        // no longer active in the hierarchy.
        if (objs.Length == 0)
        {
            if (!removerShop || !removerShop.gameObject.activeInHierarchy)
                if (bActive)
                    SetActive(false);
            return;
        }

        if (objs[0] is MajorMinorRemover)
        {
            removerShop = objs[0] as MajorMinorRemover;
            pickList = removerShop.pickList;
        }

        // 参数是pickList
        if (pickList == null)
            return;

        // 判断是否能放弃
        bool hasGiveUpButton = (removerShop != null && removerShop.canGiveUp);
        transform.FindDeepChild("giveupBtn").gameObject.SetActive(hasGiveUpButton);

        // Buttons are reused. All are hidden, copies of the first child are spawned when there are
        // more cards than buttons, and each used button is rebound and shown again. For example, 3
        // cards and 1 button spawn two copies.
        cardContainer.DeactivateAllChild();
        for (int i = 0; i < pickList.Count; ++i)
        {
            if (cardContainer.childCount <= i)
                GameManager.Instance.Spawn(cardContainer.GetChild(0).gameObject, cardContainer);
            var cardBtn = cardContainer.GetChild(i).GetComponent<BuildPrepBtn>();
            cardBtn.SetupBtn(pickList[i]);
            // Listeners are cleared first, because a reused button would otherwise collect one
            // more handler on each refresh.
            cardBtn.onClick.RemoveAllListeners();
            cardBtn.onClick.AddListener(() => SetupCardDetail(cardBtn));
            cardBtn.gameObject.SetActive(true);
        }

        SetupCardDetail(cardContainer.GetChild(0).GetComponent<BuildPrepBtn>());
    }

    public void SetupCardDetail(BuildPrepBtn inBtn)
    {
        if (interactingCardBtn)
            interactingCardBtn.FindDeepChild("outline").gameObject.SetActive(false);
        interactingCardBtn = inBtn.transform;
        interactingCardBtn.FindDeepChild("outline").gameObject.SetActive(true);

        BuildManager.Instance.GetCardTypeInfo(inBtn.inCard.id, out var cardInfo);
        if (cardInfo == null)
            return;

        cardDetail.GetComponent<CardDetail>().SetupCardDetail(cardInfo);
        detailMaxNumTxt.text = cardInfo.getCount.ToString();
        // The "#" format prints an empty string for zero, so zero or negative damage is written as
        // "0".
        damageTxt.text = (cardInfo.dmg <= 0 ? "0" : string.Format("{0:#}", cardInfo.dmg)).ToString();
        // DPS is damage divided by uptime, then rounded: damage 120 over uptime 8 gives 15. A zero
        // or negative uptime shows "0" instead of dividing.
        dpsTxt.text = (cardInfo.uptime <= 0 ? "0" : (Mathf.Round(cardInfo.dmg / cardInfo.uptime)).ToString());
        killTxt.text = cardInfo.kill.ToString();
        numTxt.text = cardInfo.useCount.ToString();
        removeMaxNumTxt.text = "-" + cardInfo.GetMaxNum().ToString();
        // 显示价格
        int price = removerShop.GetPrice(inBtn.transform);
        Transform icon = cardDetail.FindDeepChild("btn").Find("coinIcon");
        // A price of 0 hides the coin icon. A negative price means coins are gained and is shown
        // with a plus sign, so -30 shows as "+30".
        icon.gameObject.SetActive(price != 0);
        if (price != 0)
            icon.GetComponentInChildren<Text>().text = price < 0 ? "+" + (-price) : price.ToString();
    }

    public void OnBtnClick()
    {
        if (isSelected)
            return;

        // The shop hears of the pick only in the completion callback, after the animation on the
        // card's parent has played.
        ShowSelectAnimation(interactingCardBtn.parent, null,
        () =>
        {
            removerShop?.OnInteract(interactingCardBtn);
        });
    }

    public void GiveUp()
    {
        if (isSelected)
            return;
        if (removerShop)
        {
            removerShop.EndInteract();
            BuildManager.Instance.RemoveBuild(removerShop.transform, false);
        }
    }
}
