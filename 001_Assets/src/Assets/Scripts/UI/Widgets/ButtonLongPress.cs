/*
 * Extends Button with a hold timer. Pointer down starts the timer, and Update reports progress
 * each frame. Pointer up, pointer exit or losing interactable ends the hold.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 按住时每帧以进度（0~1，满 holdTime 为 1）通知 OnLongPress，满后重新计时；松开或移出时触发 OnExitPress
/// </summary>
public class ButtonLongPress : Button, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public float holdTime = 0.5f;
    public UnityAction<float> OnLongPress;
    public UnityAction OnExitPress;

    private bool _pressing;
    private float _pressedTime;

    /// <summary> 重新开始计时（连续触发时使用） </summary>
    public void ResetHold()
    {
        _pressedTime = 0;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        // A press on a non-interactable button never starts the hold.
        if (!interactable) return;
        _pressing = true;
        _pressedTime = 0;
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        ExitPress();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        ExitPress();
    }

    private void ExitPress()
    {
        // Up and exit can both arrive for one press, and this guard makes OnExitPress fire only
        // once.
        if (!_pressing) return;
        _pressing = false;
        OnExitPress?.Invoke();
    }

    private void Update()
    {
        if (!_pressing) return;
        if (!interactable)
        {
            ExitPress();
            return;
        }
        _pressedTime += Time.unscaledDeltaTime;
        // With holdTime 0.5, a hold of 0.25 s gives 0.5. Reaching 0.5 s reports 1 and restarts the
        // count. A holdTime of zero or less reports 1 every frame.
        var progress = holdTime > 0 ? Mathf.Clamp01(_pressedTime / holdTime) : 1f;
        if (progress >= 1)
            _pressedTime = 0;
        OnLongPress?.Invoke(progress);
    }
}
