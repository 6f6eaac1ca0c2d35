/*
 * A ContentSizeFitter that, after its vertical layout pass, copies its resulting height into the
 * target LayoutElement's preferred and minimum heights, so a parent layout sizes for it.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeightSyncFitter : ContentSizeFitter
{
    [SerializeField]
    private LayoutElement target;

    private RectTransform _rect;

    private RectTransform rectTransform
    {
        get
        {
            if (_rect == null)
            {
                _rect = GetComponent<RectTransform>();
            }

            return _rect;
        }
    }

    public override void SetLayoutVertical()
    {
        base.SetLayoutVertical();
        if (target != null)
        {
            target.preferredHeight = rectTransform.sizeDelta.y;
            target.minHeight = rectTransform.sizeDelta.y;
        }
    }
}
