/*
 * Each frame, fades the portrait's name, highlight, background and overlay, and greys its mask,
 * based on how far the portrait's x scale sits within scaleRange.
 */
using UnityEngine;
using UnityEngine.UI;
using Extensions;
public class TeamPortrait : BaseMonoBehaviour
{
 public Image maskImg;

 public Vector2 scaleRange = new(0.5f, 1);
 public Vector2 colorGrayRange = new(0.85f, 1);
 public Image maskImage;
 public Image frameImg;
 public Text nameTxt;
 public Image selectedImg;
 public Image bg;
 public Image bgIcon;
 public Text bgPriceTxt;
 public Image offImg;
 public Text offText;

 void Update()
 {
  // InverseLerp clamps to 0–1: with range 0.5–1 and scale 0.75, t is 0.5, so alpha is 0.5 and the
  // mask white value is 0.925.
  var t = Mathf.InverseLerp(scaleRange.x, scaleRange.y, transform.localScale.x);
  nameTxt.SetAlpha(t);
  selectedImg.SetAlpha(t);
  bg.SetAlpha(t);
  offImg.SetAlpha(t);
  maskImage.SetColorWhiteValue(Mathf.Lerp(colorGrayRange.x, colorGrayRange.y, t));
 }
}
