/*
 * Pauses the game under the "indiePanel" tag and shows an Interactable's info and one button per
 * option over a black screen. Without an Interactable, only the black screen is shown. The pause
 * is released when deactivation completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIBlackScreenPanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/UIBlackScreenPanel.prefab";
    protected Interactable interactable;
    private Text infoText;
    private Transform content;
    private Transform okBtn;

    public override void OnActivate(params object[] objs)
    {
        // Relies on child order: 0 is the info text, 1 is the button container and 2 is the ok
        // button.
        if (!infoText) infoText = transform.GetChild(0).GetComponent<Text>();
        if (!content) content = transform.GetChild(1);
        if (!okBtn) okBtn = transform.GetChild(2);
        // A missing or non-Interactable first argument leaves interactable null, which selects the
        // bare black-screen layout in RefreshPanel.
        interactable = objs.Length > 0 ? objs[0] as Interactable : null;
        base.OnActivate(objs);
        GameManager.Instance.GamePause("indiePanel");
        RefreshPanel(objs);
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        GameManager.Instance.GameResume(false, "indiePanel");
    }

    public override void RefreshPanel(params object[] objs)
    {
        if (interactable!=null)
        {
            infoText.text = interactable.GetInfo(null);
            content.DeactivateAllChild();
            // Reuses button slots and spawns copies of the first one when needed. Each slot is set
            // up first, so the name, info and number lookups get its own transform.
            for (int i = 0; i < interactable.GetBtnNum(); i++)
            {
                if (content.childCount <= i)
                    GameManager.Instance.Spawn(content.GetChild(0).gameObject, content);
                content.GetChild(i).GetComponent<InteractiveBtn>().SetupBtn(interactable);
                content.GetChild(i).Find("name").GetComponent<Text>().text = interactable.GetName(content.GetChild(i).transform);
                content.GetChild(i).Find("info").GetComponent<Text>().text = interactable.GetInfo(content.GetChild(i).transform);
                content.GetChild(i).Find("num").GetComponent<Text>().text = interactable.GetNum(content.GetChild(i).transform).ToString();
                // Turning the slot off and on makes its enable callbacks run again even when it
                // was already active.
                content.GetChild(i).gameObject.SetActive(false);
                content.GetChild(i).gameObject.SetActive(true);
            }
            infoText.gameObject.SetActive(true);
            content.gameObject.SetActive(true);
            okBtn.gameObject.SetActive(true);
            return;
        }
        infoText.gameObject.SetActive(false);
        content.gameObject.SetActive(false);
        okBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hands the ok action to the Interactable with a null transform.
    /// </summary>
    public void DeactivateForBtn()
    {
        interactable.OnInteract(null);
    }
}
