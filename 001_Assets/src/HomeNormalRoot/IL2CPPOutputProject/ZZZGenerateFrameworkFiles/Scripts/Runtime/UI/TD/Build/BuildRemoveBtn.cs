/*
 * Toggles building-removal mode in BuildManager and greys the icon while removal is active. Clicks
 * within one second of the last accepted click, in unscaled time, are ignored, so the check still
 * works while the game is paused or slowed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildRemoveBtn : PropBtn
{
    protected float lastBtnClickTime;

    public override void OnClicked()
    {
        if (Time.unscaledTime - lastBtnClickTime <= 1f)
        {
            return;
        }

        lastBtnClickTime = Time.unscaledTime;
        base.OnClicked();
        if (BuildManager.Instance.bRemovingBd)
        {
            BuildManager.Instance.EndRemove();
        }
        else
        {
            BuildManager.Instance.BeginRemove();
        }
    }
    public override void RefreshBtnInfo()
    {
        base.RefreshBtnInfo();
        if (BuildManager.Instance.bRemovingBd)
        {
            image.color = Color.grey;
        }
        else
        {
            image.color = Color.white;
        }
    }

    /// <summary>
    /// Goes straight to SetDetailPanelActiveInternal instead of the base class's
    /// SetDetailPanelActive.
    /// </summary>
    protected override void SetDetailPanelActive(bool bActive)
    {
        SetDetailPanelActiveInternal(bActive);
    }
}
