/*
 * Hands this window canvas's serialized panels and buttons to UIManager during Awake, so other
 * code can reach them through UIManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowCanvasRegister : MonoBehaviour
{
    [SerializeField] private UIBirdfoodPanel UIBirdfoodPanel;
    [SerializeField] private UIMapPanel UIMapPanel;
    [SerializeField] private UITopPanel UITopPanel;
    [SerializeField] private UISkillPanel UISkillPanel;
    [SerializeField] private UIBuildPanel UIBuildPanel;
    [SerializeField] private UITips UITips;
    [SerializeField] private UIPanel UIClearUIPanel;
    [SerializeField] private UIDialogPanel UIDialogPanel;
    [SerializeField] private UIRewardPanel UIRewardPanel;
    [SerializeField] private BuildRemoveBtn BuildRemoveBtn;

    /// <summary>
    /// Registered as UIManager's coin panel.
    /// </summary>
    [SerializeField] private UIPanel CoinPanel;

    [SerializeField] private Button UIPauseBtn;
    
    /// <summary>
    /// Only the Transform is kept; it is registered as UIManager's cancel-build button.
    /// </summary>
    [SerializeField] private Transform UICancelBuildBtn;

    void Awake()
    {
        UIManager ui = UIManager.Instance;
        ui.WindowUICanvas = GetComponent<RectTransform>();
        ui.UIBirdfoodPanel = UIBirdfoodPanel;
        ui.UIMapPanel = UIMapPanel;
        ui.UITopPanel = UITopPanel;
        ui.UISkillPanel = UISkillPanel;
        ui.UIBuildPanel = UIBuildPanel;
        ui.UITips = UITips;
        ui.UIClearUIPanel = UIClearUIPanel;
        // The dialog panel is taken from InteractEventManager's children, including inactive ones,
        // not from this object's serialized field.
        ui.UIDialogPanel = InteractEventManager.Instance.GetComponentInChildren<UIDialogPanel>(true);
        ui.UIRewardPanel = UIRewardPanel;
        ui.UIBdRmvBtn = BuildRemoveBtn;
        ui.UICoinPanel = CoinPanel;
        ui.UIPauseBtn = UIPauseBtn;
        ui.UICancelBuildBtn = UICancelBuildBtn;
    }
}
