/*
 * A daily reward tile. Clicking its background calls clickCallback. SetClaimColor and
 * SetNormalColor color the button and derive a lighter glow color from it, and they show or hide
 * the "new" marker.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework;
using Extensions;
using System;

public class DailyReward : BaseMonoBehaviour
{
  public Button bgBtn;
  public Image bgLightImg;
  public ObjectItem objectItem;
  public AvoidPunctuationText textInfoTxt;
  public RectTransform claimed;
  public RectTransform newTxtTsf;
    
  public Color claimColor;
  public Color normalColor;
  public float lightOffset = 0.2f;

  public Action clickCallback;
  void Awake() {
    bgBtn.onClick.AddListener(()=>{
      clickCallback?.Invoke();
    });
  }

  public void SetClaimColor()
  {
    bgBtn.image.color = claimColor;
    // Raises only the HSV brightness by lightOffset. For example, a value of 0.6 becomes 0.8 with
    // the default 0.2, while hue and saturation stay the same.
    Color.RGBToHSV(claimColor, out float h, out float s, out float v);
    bgLightImg.color  = Color.HSVToRGB(h, s, v + lightOffset);

    newTxtTsf.SetVisible(true, false);
  }

  public void SetNormalColor()
  {
    bgBtn.image.color = normalColor;
    Color.RGBToHSV(normalColor, out float h, out float s, out float v);
    bgLightImg.color  = Color.HSVToRGB(h, s, v + lightOffset);

    newTxtTsf.SetVisible(false, false);
  }
}
