/*
 * Colors a tab button. SetSelectColor and SetNormalColor each apply a matching pair of colors to
 * the button background and the icon, and callers switch state by calling one of the two.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackpackTag : MonoBehaviour
{
    public Button bgBtn;
    public AvoidPunctuationText titleTxt;
    public Image bgIcon;
    
    public Color selectColor;
    public Color selectIconColor = Color.black;

    public Color normalColor;
    public Color iconNormalColor = Color.white;

    public void SetSelectColor()
    {
        bgBtn.image.color = selectColor;
        bgIcon.color = selectIconColor;
    }
    
    public void SetNormalColor()
    {
        bgBtn.image.color = normalColor;
        bgIcon.color = iconNormalColor;
    }
}
