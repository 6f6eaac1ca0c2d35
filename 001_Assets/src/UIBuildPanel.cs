/*
 * Shows one build button per card in hand. On close, it cancels any pending placement or removal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UIBuildPanel : UIPanel
{
    [HideInInspector] public Transform content;
    public RefreshBdBtn refreshBdBtn;
    public CoinText coinText;
    public static int cancelBuildOnPanelTimes = 0;
    [HideInInspector] public UnityEngine.Events.UnityAction OnRefreshPanel;

    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        ResetAllBuildBtn();
    }

    /// <summary>
    /// Closing mid-placement cancels the new building, and closing mid-removal ends the removal
    /// mode.
    /// </summary>
    public override void OnDeactivate(params object[] objs)
    {
        base.OnDeactivate(objs);
        ResetAllBuildBtn();
        if (BuildManager.Instance.newBuildingId != EPropId.none)
        {
            BuildManager.Instance.CancelBuild();
        }
        if (BuildManager.Instance.bRemovingBd)
        {
            BuildManager.Instance.EndRemove();
        }
    }
    
    /// <summary>
    /// A bool first argument animates the change: the old buttons shrink over 0.1 s and then hide,
    /// and the new ones grow after a 0.1 s delay. SetUpdate(true) keeps the animation running while
    /// time is paused. Killing with complete first finishes tweens left from a previous refresh.
    /// </summary>
    public override void RefreshPanel(params object[] objs)
    {
        DOTween.Kill(gameObject, true);
        float duration = 0.1F;
        var btns = transform.GetComponentsInChildren<BuildBtn>(true);
        for (int i = 0; i < btns.Length; i++)
        {
            var btn = btns[i];
            btn.Deactivate();
            btn.transform.localScale = Vector3.one;
            if (objs.Length > 0 && objs[0] is bool)
            {
                btn.transform.DOScale(0, duration).SetUpdate(true).SetId(gameObject).OnComplete(()=>
                {
                    btn.gameObject.SetActive(false);
                });
            }
            else
            {
                btn.gameObject.SetActive(false);
            }
        }
        var index = 0;
        var cards = BuildManager.Instance?.InHandCards;
        if (!content)
        {
            content = transform.FindDeepChild("Content");
        }
        // Card count is clamped to 4..6, minus 4, times -10. So 3 cards give 0 spacing, 5 give
        // -10, and 8 give -20, which tightens crowded rows.
        content.GetComponent<HorizontalLayoutGroup>().spacing = ((cards.Count < 4? 4 : (cards.Count < 6? cards.Count : 6)) - 4)*-10;
        for (var i = 0; i < cards.Count; i++) 
        {
            var info = cards[i];
            if (content.childCount < index + 1) GameManager.Instance.Spawn(content.GetChild(0).gameObject, content);
            var buildBtn = content.GetChild(index).GetComponent<BuildBtn>();
            if (objs.Length > 0 && objs[0] is bool)
            {
                buildBtn.transform.DOScale(1, duration).SetUpdate(true).SetDelay(duration).SetId(gameObject).OnComplete(()=>
                {
                    buildBtn?.gameObject.SetActive(true);
                });
            }
            else
            {
                buildBtn.gameObject.SetActive(true);
            }
            buildBtn.SetupBtn(info);
            index += 1;
        }
        OnRefreshPanel?.Invoke();
    }

    public void ResetAllBuildBtn()
    {
        var btns = GetComponentsInChildren<BuildBtn>();
        foreach (var btn in btns)
        {
            btn.RefreshBtnInfo();
        }
    }
    
    /// <summary>
    /// content is set in RefreshPanel, so this needs a refresh to have run first.
    /// </summary>
    public Transform GetBuildBtnByIndex(int index)
    {
        return content.GetChild(index);
    }
}
