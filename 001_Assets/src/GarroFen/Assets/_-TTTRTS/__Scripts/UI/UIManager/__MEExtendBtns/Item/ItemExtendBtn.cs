/*
 * Shows one currency or item count with an optional add button that opens the matching market tab.
 * Child widgets are found lazily by name through the v-prefixed properties, and Awake wires the
 * add button to AddBtnClickHandle. SetupBtn only accepts an FItemStatus and stores its id before
 * the base setup, so GetComps can apply the prop image. UpdateStyle toggles the add button, and
 * ItemLackHandle flashes the count red.
 */
using DG.Tweening;
using I2.Loc;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class ItemExtendBtn : PropBtn
{
    private Button _addBtn;
    private Text _numText;
    private HorizontalLayoutGroup _horizontalLayoutGroup;

    /// <summary>
    /// Searches the whole hierarchy for "addBtn" on first use and caches the result; it stays null
    /// when there is no such child.
    /// </summary>
    public Button vAddBtn
    {
        get
        {
            if (!_addBtn)
            {
                _addBtn = transform.FindDeepChild("addBtn")?.GetComponentInChildren<Button>(true);
            }

            return _addBtn;
        }
    }

    public Text vNumText
    {
        get
        {
            if (!_numText)
            {
                _numText = transform.Find("num")?.GetComponentInChildren<Text>(true);
            }

            return _numText;
        }
    }

    public HorizontalLayoutGroup vHorizontalLayoutGroup
    {
        get
        {
            if (_horizontalLayoutGroup == null)
            {
                _horizontalLayoutGroup = transform.GetComponent<HorizontalLayoutGroup>();
            }

            return _horizontalLayoutGroup;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Without an add button nothing is subscribed, so the click handler never runs.
        if (vAddBtn)
        {
            vAddBtn.onClick.AddListener(AddBtnClickHandle);
        }
    }

    public override void SetupBtn(object obj)
    {
        if (obj is FItemStatus item)
        {
            // id is set before base.SetupBtn because the base setup and GetComps work from it.
            id = item.id;

            base.SetupBtn(obj);

            gameObject.SetActive(true);
        }
    }

    public override void GetComps()
    {
        base.GetComps();

        // This fallback is used only when the base lookup left btnImage empty.
        if (!btnImage && transform.childCount > 0)
        {
            btnImage = transform.FindDeepChild("btnImg")?.GetComponent<Image>();
        }

        if (prop && btnImage)
        {
            btnImage.sprite = prop.Image;
        }
    }

    private void AddBtnClickHandle()
    {
        // Bird food and tickets both open the Chest tab, and any other id does nothing. Every
        // branch clears the open UI first.
        switch (id)
        {
            case EPropId.misc_birdfood:
            {
                UIManager.Instance.ClearAllUI();
                UIManager.Instance.UIMarketPanel.SetActive(true,UIMarketPanel.UIMarketType.Chest);
            }
                break;
            case EPropId.misc_diamond:
            {
                UIManager.Instance.ClearAllUI();
                UIManager.Instance.UIMarketPanel.SetActive(true,UIMarketPanel.UIMarketType.BuyDiamond);
            }
                break;
            case EPropId.misc_token:
            {
                UIManager.Instance.ClearAllUI();
                UIManager.Instance.UIMarketPanel.SetActive(true,UIMarketPanel.UIMarketType.BuyToken);
            }
                break;
            case EPropId.misc_ticket:
            {
                UIManager.Instance.ClearAllUI();
                UIManager.Instance.UIMarketPanel.SetActive(true,UIMarketPanel.UIMarketType.Chest);
            }
                break;
        }
    }

    public void UpdateStyle(bool showAddBtn = false)
    {
        if (vAddBtn)
        {
            vAddBtn.gameObject.SetActive(showAddBtn);
        }

        if (vHorizontalLayoutGroup)
        {
            // Reserves 26 units on the right of the layout for the add button.
            vHorizontalLayoutGroup.padding.right = showAddBtn ? 26 : 0;
        }
    }

    public void ItemLackHandle()
    {
        var duration = 0.5f;
        var text = GetComponentInChildren<Text>();
        if (text)
        {
            // Completes any running tween on the text so the flash restarts from red.
            // SetUpdate(true) lets the 0.5-second fade back to white run even when the time scale
            // is zero.
            DOTween.Kill(text, true);
            text.color = Color.red;
            text.DOColor(Color.white, duration).SetUpdate(true);
        }
    }
}
