/*
 * Shows a message and an optional icon, then closes itself after showDuration of unscaled time and
 * runs the one-shot animationDone callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 屏幕提示：SetActive(true, 文字, 图标) 显示一段时间后自动关闭，并通知 animationDone
/// </summary>
public class UITips : UIPanel
{
    public Text infoTxt;
    public Image iconImg;
    public float showDuration = 1.5f;
    public UnityAction animationDone;

    private float _shownTime;

    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        // A first argument that isn't a string gives null text.
        if (infoTxt && objs.Length > 0)
            infoTxt.text = objs[0] as string;
        if (iconImg)
        {
            var icon = objs.Length > 1 ? objs[1] as Sprite : null;
            iconImg.sprite = icon;
            // Without a Sprite as the second argument, the icon is hidden.
            iconImg.gameObject.SetActive(icon != null);
        }
        _shownTime = 0;
    }

    private void Update()
    {
        if (!bActive) return;
        _shownTime += Time.unscaledDeltaTime;
        if (_shownTime < showDuration) return;
        SetActive(false);
        // The callback is cleared before it runs, so it fires only once and may set a new one.
        var done = animationDone;
        animationDone = null;
        done?.Invoke();
    }
}
