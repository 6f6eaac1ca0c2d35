/*
 * Asks the player for a review. Startup shows the panel only when the Special agent is not an
 * EmptySpecialAgent. While the panel is enabled, InteractEvent.stopInteractEvent is true.
 * Disabling, destroying or closing the panel clears it. Enabling the panel also sets
 * GameManager.PopEvaluatePanel.
 */
using CoreKit.Agent;
using Framework.UIKit;
using UnityEngine;
using UnityEngine.UI;

public class UIEvaluatePanel : UIView
{
    public static string path = "Assets/Prefabs/UI/UIEvaluatePanel.prefab";
    public Button jumpBtn;
    public Button closeBtn;

    void Awake()
    {
        jumpBtn.onClick.AddListener(OnJumpBtnClick);
        closeBtn.onClick.AddListener(OnCloseBtnClick);
    }

    public void Startup()
    {
        // The check is on the exact type, so a subclass of EmptySpecialAgent would still show the
        // panel.
        var isActive = AgentHub.Instance.Special.GetType() != typeof(EmptySpecialAgent);
        gameObject.SetActive(isActive);
    }

    private void OnJumpBtnClick()
    {
        AgentHub.Instance.Special.callReview();
        Close();
    }

    void OnEnable()
    {
        GameManager.Instance.PopEvaluatePanel = true;
        InteractEvent.stopInteractEvent = true;
    }

    void OnDisable()
    {
        InteractEvent.stopInteractEvent = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        InteractEvent.stopInteractEvent = false;
    }

    void OnCloseBtnClick()
    {
        Close();
    }

    public override void Close()
    {
        base.Close();
        gameObject.SetActive(false);
        InteractEvent.stopInteractEvent = false;
    }
}
