/*
 * Opens the popup showing one page and hiding the others. Page 0 fills a table with one row per
 * entry of the chest list chosen by currentType. It reuses existing rows, spawns copies of the
 * first row when more are needed, and hides leftover rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// 商店说明弹窗：第 0 页是当前宝箱的掉落概率表，其它页是静态说明
public class UIMarketNotice : MonoBehaviour
{
    public List<UIMarketPanel.ChestItem> chestL = new List<UIMarketPanel.ChestItem>();
    public List<UIMarketPanel.ChestItem> chestM = new List<UIMarketPanel.ChestItem>();
    public List<UIMarketPanel.ChestItem> chestS = new List<UIMarketPanel.ChestItem>();
    /// 0 小 / 1 中 / 2 大宝箱
    public int currentType;

    public List<RectTransform> pages = new List<RectTransform>();
    /// 概率表：每行 0 图标、1 数量、2 概率
    public RectTransform probabilityContent;
    public Button closeBtn;

    private void Awake()
    {
        if (closeBtn) closeBtn.onClick.AddListener(HideNoticePop);
    }

    public void Startup(int page)
    {
        // Every page whose index differs from page is hidden, so an out-of-range page number hides
        // them all.
        gameObject.SetActive(true);
        for (var i = 0; i < pages.Count; i++)
            if (pages[i]) pages[i].gameObject.SetActive(i == page);
        // currentType 0 picks chestS, 1 picks chestM, and any other value picks chestL.
        if (page == 0) ShowProbability(currentType == 0 ? chestS : currentType == 1 ? chestM : chestL);
    }

    private void ShowProbability(List<UIMarketPanel.ChestItem> chests)
    {
        // Without at least one existing row there is no template to clone, so nothing is shown.
        if (!probabilityContent || probabilityContent.childCount == 0) return;
        // Each row's percentage is portion × 100 / total; for example, portions 1 and 3 give a
        // total of 4 and rows of 25% and 75%.
        var total = chests.Sum(it => it.portion);
        for (var i = 0; i < probabilityContent.childCount; i++)
            probabilityContent.GetChild(i).gameObject.SetActive(false);
        for (var i = 0; i < chests.Count; i++)
        {
            // The next line reads child i, so this relies on Spawn adding exactly one row under
            // the content as its parent.
            if (probabilityContent.childCount <= i)
                GameManager.Instance.Spawn(probabilityContent.GetChild(0).gameObject, probabilityContent);
            var row = probabilityContent.GetChild(i);
            row.GetChild(0).GetComponent<Image>().sprite = PropManager.GetProp(chests[i].id).Image;
            row.GetChild(1).GetComponent<Text>().text = chests[i].num.ToString();
            // A total of zero shows every row as 0% instead of dividing by zero.
            row.GetChild(2).GetComponent<Text>().text = (total > 0 ? chests[i].portion * 100 / total : 0f) + "%";
            row.gameObject.SetActive(true);
        }
    }

    public void HideNoticePop()
    {
        gameObject.SetActive(false);
    }
}
