/*
 * A Container of BuffPrepBtn items that also holds the selected, equipped and redDot
 * RectTransforms.
 */
using UnityEngine;

public class BuffPrepBtnContainer : Container<BuffPrepBtn>
{
    public RectTransform selected;
    public RectTransform equipped;
    public RectTransform redDot;
}
