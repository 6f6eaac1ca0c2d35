/*
 * Parts of the dialog prefab. DialogController fills the texts, toggles the buttons and wires
 * every button, the background included.
 */
using Framework.Language;
using UnityEngine;
using UnityEngine.UI;

public class DialogView : UIPanel
{
    public Button bgBtn;

    public Text topTitleTxt;
    public Button titleCloseBtn;

    public Text bottomInfoTxt;
    public RectTransform bottomItems;

    public Button layoutConfirmBtn;
    public Text confirmText;
    public Button layoutCancelBtn;
    public Text cancelText;
}
