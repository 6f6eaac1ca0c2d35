/*
 * Moves a tutorial hand in LateUpdate toward one of three mutually exclusive targets, chosen by
 * the last Set call: a point inside a RectTransform, a Transform plus an offset, or a fixed
 * position plus an offset. SetAnim stores the gesture name in currentAnim and mirrors the x scale,
 * but no animation is played here. When auto-hide is on, the first child is hidden while any
 * active UIPanel has bIndie set.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 教学用的手指：指向世界物体、UI 或一个位置，并播放点击/长按/拖拽等手势动画
/// </summary>
public class HandIndicator : MonoBehaviour
{
    public const string animPointer = "pointer", animClicker = "click", animLongPress = "longPress",
        animDragUp = "dragUp", animDragRight = "dragRight", animDragLeft = "dragLeft", animPinch = "pinch";

    [HideInInspector] public string currentAnim = animPointer;
    [HideInInspector] public bool flip;

    private Transform _target;
    private RectTransform _rectTarget;
    private Vector2 _rectPivot = new Vector2(0.5f, 0.5f);
    private Vector3 _offset;
    private Vector3? _targetPos;
    private bool _autoHideByIndiePanel;

    public void SetTarget(Transform target, Vector3 offset = default)
    {
        _target = target;
        _rectTarget = null;
        _targetPos = null;
        _offset = offset;
        // Follow runs at once so the hand is in place this frame; SetTargetPos waits for
        // LateUpdate unless immediately is true.
        Follow();
    }

    public void ChangeTarget(Transform target)
    {
        // The previous offset is kept even if it came from SetTargetPos, whereas SetRectTarget
        // resets it to zero.
        SetTarget(target, _offset);
    }

    public void SetRectTarget(RectTransform rect, Vector2? pivot = null)
    {
        _rectTarget = rect;
        _target = null;
        _targetPos = null;
        _offset = Vector3.zero;
        // The pivot is normalized over the rect, with (0,0) at its minimum corner. For a centered
        // 200×100 rect, rect.x is -100 and rect.y is -50, so pivot (0.5,0.5) gives local (0,0).
        _rectPivot = pivot ?? new Vector2(0.5f, 0.5f);
        Follow();
    }

    /// <param name="immediately">立即到位（不等下一帧跟随）</param>
    public void SetTargetPos(Vector3 pos, Vector3 offset = default, bool immediately = false)
    {
        _target = null;
        _rectTarget = null;
        _targetPos = pos;
        _offset = offset;
        if (immediately)
            Follow();
    }

    public void SetAnim(string animName, bool autoFlip)
    {
        currentAnim = animName;
        // The hand flips only when autoFlip is set, a main camera exists and the hand is on the
        // right half of the viewport. The Switch methods pass false, so they also undo any flip.
        flip = autoFlip && Camera.main && Camera.main.WorldToViewportPoint(transform.position).x > 0.5f;
        var scale = transform.localScale;
        // Abs keeps the existing scale magnitude, and only the sign follows flip.
        scale.x = Mathf.Abs(scale.x) * (flip ? -1 : 1);
        transform.localScale = scale;
    }

    public void SwitchToPointer() => SetAnim(animPointer, false);
    public void SwitchToClicker() => SetAnim(animClicker, false);
    public void SwitchToLongPress() => SetAnim(animLongPress, false);
    public void SwitchToDragUp() => SetAnim(animDragUp, false);
    public void SwitchToDragRight() => SetAnim(animDragRight, false);
    public void SwitchToDragLeft() => SetAnim(animDragLeft, false);
    public void SwitchToPinch() => SetAnim(animPinch, false);

    /// <summary> 有独立面板（bIndie）打开时隐藏手指 </summary>
    public void SetAutoHideByIndiePanel(bool hide)
    {
        _autoHideByIndiePanel = hide;
    }

    private void LateUpdate()
    {
        Follow();
        // Only the first child is shown or hidden, so with no child there is nothing to toggle.
        if (transform.childCount == 0)
            return;
        var hidden = _autoHideByIndiePanel && UIManager.Instance &&
                     UIManager.Instance.ActiveUIPanelList.Any(panel => panel is UIPanel { bIndie: true });
        transform.GetChild(0).gameObject.SetActive(!hidden);
    }

    private void Follow()
    {
        // The rect target takes priority, then the transform, then the fixed position. A destroyed
        // target tests false and the Set methods clear the others, so in that case the hand stays
        // where it is.
        if (_rectTarget)
        {
            var rect = _rectTarget.rect;
            var local = new Vector3(rect.x + rect.width * _rectPivot.x, rect.y + rect.height * _rectPivot.y);
            transform.position = _rectTarget.TransformPoint(local);
        }
        else if (_target)
            transform.position = _target.position + _offset;
        else if (_targetPos.HasValue)
            transform.position = _targetPos.Value + _offset;
    }
}
