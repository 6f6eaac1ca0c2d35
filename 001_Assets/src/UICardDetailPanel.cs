/*
 * Shows card details, or details of any other object, while the game is paused under this panel's
 * name. Touch input stays off until deactivation completes.
 */
using Framework.UIKit;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UICardDetailPanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/UICardDetailPanel.prefab";
    public CardDetail cardDetail;
    public OtherDetail otherDetail;
    private Text infoText;
    private Transform detail;

    public override void OnActivate(params object[] objs)
    {
        if (!infoText) infoText = transform.GetChild(0).GetComponent<Text>();
        if (!detail) detail = transform.GetChild(1);
        // Without arguments it returns before base.OnActivate, so the panel is not activated.
        if (objs.Length == 0) return;
        base.OnActivate(objs);
        // FCardTypeInfo goes to the card view, and any other object goes to the generic view.
        if (objs[0] is FCardTypeInfo)
        {
            var info = objs[0] as FCardTypeInfo;
            cardDetail.SetupCardDetail(info);
            cardDetail.gameObject.SetActive(true);
        }
        else
        {
            otherDetail.SetupCardDetail(objs[0]);
            otherDetail.gameObject.SetActive(true);
        }
        GameManager.Instance.GamePause(name);
        PlayerController.Instance.disableEasyTouch = true;
        RefreshPanel(objs);
    }

    public override void OnDeactivate(params object[] objs)
    {
        GameManager.Instance.GameResume(false, name);
        base.OnDeactivate(objs);
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        PlayerController.Instance.disableEasyTouch = false;
    }

    /// <summary>
    /// Hides the given detail view and then closes the panel, so it opens empty next time.
    /// </summary>
    public void CloseDetail(Transform detail)
    {
        detail.gameObject.SetActive(false);
        SetActive(false);
    }
}
