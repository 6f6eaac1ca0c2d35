/*
 * Drives a button bound to an Interactable object. GetComps caches child widgets from the prefab.
 * SetupBtn asks the Interactable for the prop, price, image and bird food, keyed by this button's
 * transform, and then either fills the button or hides it. RefreshBtnInfo adds crafting progress
 * when the target is a CraftMachine, and IsInteractable derives the enabled flag from price, bird
 * food and panel state. SetupBtn must run before RefreshBtnInfo, SetupDetailPanel or
 * IsInteractable, since they read the interactive and price it stores.
 */
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class InteractiveBtn : PropBtn
{
    protected int price; //交互价格（积分或金币等）
    protected int birdfood; //交互价格（鸟粮）

    protected Text coinText;
    protected Text birdfoodText;

    //皮肤相关组件
    protected SkeletonGraphic skeleImgSkeletonGraphic;

    //工作时进度条
    private Image progressBar;
    private Text textCraftingNum;

    /// <summary>
    /// Set from SetupBtn's argument; it is null when that argument is not an Interactable, and the
    /// button is then hidden.
    /// </summary>
    protected Interactable interactive;
    
    #region FindComp

    public override void GetComps() //Comps are elements attached in prefab
    {
        // Without a GameManager instance nothing is looked up, so every cached field keeps its
        // current value.
        if (!GameManager.Instance)
            return;

        if (!detailPanel)
        {
            var comp = GetComponentInChildren<VerticalLayoutGroup>(true);
            detailPanel = comp != null ? comp.transform : null;
        }

        if (!btnImage && transform.childCount > 0)
            btnImage = transform.GetChild(0).GetComponent<Image>();

        if (!uiPanel)
        {
            // Takes the first UIPanel found from this object upward, or null when there is none;
            // SetupBtn and IsInteractable treat a missing or inactive panel as disabled.
            uiPanel = GetComponentsInParent<UIPanel>(true).Length > 0
                ? GetComponentsInParent<UIPanel>(true)[0]
                : null;
        }

        if (!coinText)
        {
            var coinT = transform.FindDeepChild("price");
            coinText = coinT != null ? coinT.GetComponentInChildren<Text>() : null;
        }

        if (!birdfoodText)
        {
            var birdfoodT = transform.FindDeepChild("birdfood");
            birdfoodText = birdfoodT != null ? birdfoodT.GetComponentInChildren<Text>() : null;
        }

        if (!skeleImgSkeletonGraphic)
        {
            skeleImgSkeletonGraphic = GetComponentInChildren<SkeletonGraphic>(true);
        }

        if (!progressBar)
        {
            var progressBarT = transform.FindDeepChild("progressBar");
            progressBar = progressBarT != null ? progressBarT.GetComponent<Image>() : null;
        }

        // Depends on the progressBar lookup just above, so this order must stay; with no bar there
        // is no count text either.
        if (!textCraftingNum)
        {
            textCraftingNum = progressBar != null ? progressBar.GetComponentInChildren<Text>() : null;
        }
    }
    
    #endregion

    public override void SetupBtn(object obj)
    {
        base.SetupBtn(obj);

        interactive = obj as Interactable;

        // The button is hidden and left unfilled when its panel is missing or inactive, the object
        // is not an Interactable, or the Interactable reports this button as inactive.
        if (!uiPanel || !uiPanel.bActive || interactive == null || !interactive.IsBtnActive(transform))
        {
            gameObject.SetActive(false);
            return;
        }

        prop = interactive.GetProp(transform);
        price = interactive.GetPrice(transform);

        if (prop)
        {
            id = prop.id;
        }
        else
        {
            id = EPropId.none;
        }
        
        //设置材料的图片
        btnImage.sprite = interactive.GetImg(transform);
        //设置皮肤的图片
        if (!btnImage.sprite && prop && prop.skeleAnim)
        {
            // The prop's Spine animation is used only when no sprite was returned, and the skin
            // widget is shown in place of the plain image.
            skeleImgSkeletonGraphic.gameObject.SetActive(true);
            btnImage.gameObject.SetActive(false);
            skeleImgSkeletonGraphic.skeletonDataAsset = ((SkeletonRenderer)prop.skeleAnim).skeletonDataAsset;
            var initialSkinName = ((SkeletonRenderer)prop.skeleAnim).initialSkinName;
            skeleImgSkeletonGraphic.initialSkinName = initialSkinName;
            // Clear followed by Initialize(true) rebuilds the graphic from the data asset and skin
            // name just assigned.
            skeleImgSkeletonGraphic.Clear();
            skeleImgSkeletonGraphic.Initialize(true);

            //设置大小,不要遮挡图标
            SetSkinSize(45, 0.5f);
        }
        else
        {
            // The null-conditional lets prefabs without a skin widget take this path.
            skeleImgSkeletonGraphic?.gameObject.SetActive(false);
            btnImage.gameObject.SetActive(true);
        }

        //鸟粮
        birdfood = interactive.GetBirdfood(transform); //(鸟粮为负数应该是加粮)
        if (birdfoodText)
        {
            // A negative value is shown as a gain, so -3 displays "+3" and 5 displays "5"; a value
            // of zero hides the parent counter.
            birdfoodText.text = (birdfood < 0 ? "+" : "") + Mathf.Abs(birdfood).ToString(); //鸟粮为负数应该是加粮

            if (birdfood != 0)
                birdfoodText.transform.parent.gameObject.SetActive(true);
            else
                birdfoodText.transform.parent.gameObject.SetActive(false);
        }

        // Hidden on every setup; RefreshBtnInfo shows it again for crafting machines.
        progressBar?.gameObject.SetActive(false);

        //设置边框 - 档次
        if (GameManager.Instance && (PropManager.IsMajorBd(id) || PropManager.IsMinorBd(id))) //XBlock
        {
            // The border index comes from rarity, and blocks that are not major are shifted by 5.
            // Rarity 2 picks entry 2 for a major block and entry 7 for a minor one; all other ids
            // use entry 10.
            var num = PropManager.GetRarity(id);

            // 副块未升级时，一律设置档次为白色
            if (!PropManager.IsMajorBd(id))
                num += 5;

            image.sprite = optImgList[num];
        }
        else
        {
            image.sprite = optImgList[10];
        }

        gameObject.SetActive(true);
        // Recomputes the interactable flag from the price and bird food just stored.
        IsInteractable();
    }

    public override void RefreshBtnInfo()
    {
        base.RefreshBtnInfo();

        // Only CraftMachine targets have progress to show; other targets keep what
        // base.RefreshBtnInfo set.
        var cm = interactive as CraftMachine;
        if (cm == null)
            return;

        var num = cm.GetTotalCraftingNum();
        var progressPercentage = cm.GetCraftingProgress();

        // A negative progress hides the bar; a progress of 0.4 fills 40% of it.
        if (progressBar && progressPercentage >= 0)
        {
            progressBar.fillAmount = progressPercentage;
            progressBar.gameObject.SetActive(true);
        }
        else if(progressBar && progressBar.gameObject.activeSelf)
        {
            progressBar.gameObject.SetActive(false);
        }
        
        // A count of zero hides the number.
        if (textCraftingNum && num > 0)
        {
            textCraftingNum.text = num.ToString();
            textCraftingNum.gameObject.SetActive(true);
        }
        else if(textCraftingNum && textCraftingNum.gameObject.activeSelf)
        {
            textCraftingNum.gameObject.SetActive(false);
        }
    }

    public override bool SetupDetailPanel()
    {
        base.SetupDetailPanel();

        // Children named "name" and "info" get text only when the Interactable returns non-empty
        // text. Any other child, or one whose text is empty, is hidden only when there is no prop;
        // otherwise it is left as base.SetupDetailPanel set it.
        for (var i = 0; i < detailPanel.childCount; i++)
        {
            var t = detailPanel.GetChild(i);
            if (t.name == "name" && interactive.GetName(transform) != "")
            {
                t.GetComponent<Text>().text = interactive.GetName(transform);
                t.gameObject.SetActive(true);
            }
            else if (t.name == "info" && interactive.GetInfo(transform) != "")
            {
                t.GetComponent<Text>().text = interactive.GetInfo(transform);
                t.gameObject.SetActive(true);
            }
            else if (!prop)
            {
                t.gameObject.SetActive(false);
            }
        }

        return true;
    }

    /// <summary>
    /// Fits the skin's bounds into a size-by-size box by its longer side and shifts it vertically,
    /// where a yPosRelative of 0.5 centres it. For example, bounds of 90x60 with size 45 give a
    /// scale of 0.5, and with pivot (0.5, 0.5) the position becomes (0, 0).
    /// </summary>
    public void SetSkinSize(float size, float yPosRelative)
    {
        if (!skeleImgSkeletonGraphic.gameObject.activeSelf)
        {
            return;
        }

        // The graphic is turned off while its rect is matched to the skeleton bounds, and the
        // callback at the end turns it back on.
        skeleImgSkeletonGraphic.enabled = false;
        skeleImgSkeletonGraphic.MatchRectTransformWithBounds();

        var scale = skeleImgSkeletonGraphic.rectTransform.sizeDelta.x >
                    skeleImgSkeletonGraphic.rectTransform.sizeDelta.y
            ? size / skeleImgSkeletonGraphic.rectTransform.sizeDelta.x
            : size / skeleImgSkeletonGraphic.rectTransform.sizeDelta.y;
        skeleImgSkeletonGraphic.rectTransform.localScale = Vector3.one * scale;

        skeleImgSkeletonGraphic.rectTransform.anchoredPosition = new Vector2(
            skeleImgSkeletonGraphic.rectTransform.sizeDelta.x * (
                skeleImgSkeletonGraphic.rectTransform.pivot.x - 0.5f),
            skeleImgSkeletonGraphic.rectTransform.sizeDelta.y * (
                skeleImgSkeletonGraphic.rectTransform.pivot.y - yPosRelative)
        ) * scale;

        //强制刷新skeleImgSkeletonGraphic
        UpdateEx.NextFrameRun(() => { skeleImgSkeletonGraphic.enabled = true; });
    }

    /// <summary>
    /// The button is enabled when either cost is positive and affordable, or when both costs are
    /// zero or less. In every case the Interactable, its button and the panel must also be active.
    /// For example, a price of 10 with 5 coins and no bird food fails, but adding a bird food cost
    /// of 2 with 3 in stock passes. Without a GameManager the previous flag is kept.
    /// </summary>
    public override bool IsInteractable()
    {
        if (GameManager.Instance)
        {
            interactable =
                ((price > 0 && PlayerController.Instance.Coin.Value >= price) ||
                 (birdfood > 0 && ItemManager.birdFood.Value >= birdfood) ||
                 (price <= 0 && birdfood <= 0)) && interactive != null
                && interactive.IsBtnActive(transform) && uiPanel &&
                uiPanel.bActive;
        }

        return base.IsInteractable();
    }
}
