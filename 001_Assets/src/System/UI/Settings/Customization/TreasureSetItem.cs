/*
 * Holds the text, image and prop-id references for one treasure-set entry; it has no behaviour of
 * its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Extensions;


public class TreasureSetItem : BaseMonoBehaviour
{
 public Text layoutTitleTxt;
 public RectTransform @set;
 public Image setImg;
 public Image bottomImg;
 public ScrollableText layoutDetailTxt;
 public EPropId setId;
}
