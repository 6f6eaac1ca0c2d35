/*
 * Lays out a row of child cards around a fractional centre position, scaling each card by its
 * distance from that centre. Dragging moves the position directly, and ShowIndex tweens it to a
 * whole index; every change re-runs Layout. SetChildren must be called after the set of children
 * changes, because layout and drag only see the cached array. The size, slide and switch
 * animations move or resize the list itself and set the flags that animating reports.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 抽屉式横向列表：子物体按与选中项的距离排开并缩放，拖动或 ShowIndex 切换选中项
/// </summary>
public class CurveLayout : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Together with spacing, childSize.x sets the distance between neighbouring cards: 100 + 20
    /// gives a step of 120.
    /// </summary>
    public Vector2 childSize = new Vector2(100, 100);
    /// <summary> 非零时自身大小固定为它（SizeAnimation 的目标） </summary>
    public Vector2 forceSelfSize;
    /// <summary> 选中项缩放为 y，最远处缩放为 x </summary>
    public Vector2 scaleRange = new Vector2(0.5f, 1f);
    public float spacing = 20f;
    public float scrollDuration = 0.25f;
    public float slowlyScrollDuration = 0.6f;
    public float sizeDuration = 0.25f;
    public float slideDistance = 300f;

    /// <summary>
    /// Gates only the drag handlers; ShowIndex still works when this is false.
    /// </summary>
    public bool interactable = true;
    /// <summary>
    /// When true, dragging reports no index changes while moving, and the index is reported once
    /// the settle scroll completes.
    /// </summary>
    public bool endDragIndexUpdate;
    public UnityAction<int> indexCallback;
    public UnityAction onBeginDrag;

    [NonSerialized] public RectTransform[] children = new RectTransform[0];
    [NonSerialized] public bool switchAnimating;
    [NonSerialized] public bool slideAnimating;
    private bool _scrolling;
    public bool animating => _scrolling || switchAnimating || slideAnimating;

    public int index { get; private set; }
    /// <summary>
    /// Fractional index of the card at the centre; 1.5 puts the centre halfway between cards 1 and
    /// 2.
    /// </summary>
    private float _position;
    private Tween _tween;

    private float step => childSize.x + spacing;

    public void SetChildren()
    {
        var list = new List<RectTransform>();
        foreach (Transform child in transform)
            if (child.gameObject.activeSelf && child is RectTransform rect)
                list.Add(rect);
        children = list.ToArray();
        // The index is clamped to the new count (0 when there are no children), and the position
        // snaps there without animation or callback.
        index = Mathf.Clamp(index, 0, Mathf.Max(0, children.Length - 1));
        _position = index;
        Layout();
    }

    public Vector2 GetDrawerRange() => scaleRange;

    public void ShowIndex(int targetIndex, bool needAnimation = true, bool slowly = false, Action callback = null)
    {
        // Example: with 5 cards, a target of 7 becomes 4.
        index = Mathf.Clamp(targetIndex, 0, Mathf.Max(0, children.Length - 1));
        // Killing the previous scroll skips its OnComplete, so its callbacks never fire.
        _tween?.Kill();
        _scrolling = false;
        if (!needAnimation)
        {
            _position = index;
            Layout();
            callback?.Invoke();
            return;
        }
        _scrolling = true;
        // SetUpdate(true) runs the scroll on unscaled time, so it plays while the game is paused.
        _tween = DOTween.To(() => _position, v => { _position = v; Layout(); }, index, slowly ? slowlyScrollDuration : scrollDuration)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                _scrolling = false;
                indexCallback?.Invoke(index); // a scroll (a tap or a drag) reports its index at its end; a jump without animation does not
                callback?.Invoke();
            });
    }

    /// <summary> 列表大小变为 count 个子物体（或 forceSelfSize） </summary>
    public void SizeAnimation(int count, bool horizontal, bool needAnimation)
    {
        var rect = (RectTransform)transform;
        var size = rect.sizeDelta;
        // Example: horizontal, with childSize.x 100 and count 3, gives a width of min(target,
        // 300). So forceSelfSize can shrink the list but never grow it past its children.
        var target = forceSelfSize != Vector2.zero ? forceSelfSize : childSize * count;
        if (horizontal) size.x = Mathf.Min(target.x, childSize.x * count);
        else size.y = Mathf.Min(target.y, childSize.y * count);
        rect.DOKill();
        rect.DOSizeDelta(size, needAnimation ? sizeDuration : 0).SetUpdate(true);
    }

    /// <summary> 整个列表向一侧滑出再从另一侧滑回，中间调用 callback 换内容 </summary>
    public void SlideOutAnimation(bool toLeft, Action callback)
    {
        slideAnimating = true;
        var rect = (RectTransform)transform;
        var org = rect.anchoredPosition;
        var dir = toLeft ? -1 : 1;
        rect.DOAnchorPos(org + Vector2.right * (dir * slideDistance), sizeDuration).SetUpdate(true).OnComplete(() =>
        {
            slideAnimating = false; // the content changed inside the slide may scroll to its selected card
            callback?.Invoke();
            slideAnimating = true;
            // After the callback, the list reappears on the opposite side and slides back to where
            // it started.
            rect.anchoredPosition = org - Vector2.right * (dir * slideDistance);
            rect.DOAnchorPos(org, sizeDuration).SetUpdate(true).OnComplete(() => slideAnimating = false);
        });
    }

    /// <summary> 列表收起再展开，中间调用 callback 换内容 </summary>
    public void SwitchAnimation(Action callback)
    {
        switchAnimating = true;
        transform.DOScaleY(0f, sizeDuration * 0.5f).SetUpdate(true).OnComplete(() =>
        {
            callback?.Invoke();
            transform.DOScaleY(1f, sizeDuration * 0.5f).SetUpdate(true).OnComplete(() => switchAnimating = false);
        });
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!interactable) return;
        // Stopping the scroll lets the drag continue from wherever the tween left the position.
        _tween?.Kill();
        onBeginDrag?.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!interactable || children.Length == 0) return;
        // Example with a step of 120: dragging 60 px right moves the position back by 0.5. The
        // position is clamped to the first and last card.
        _position = Mathf.Clamp(_position - eventData.delta.x / step, 0, children.Length - 1);
        Layout();
        if (!endDragIndexUpdate)
            UpdateIndex();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!interactable || children.Length == 0) return;
        ShowIndex(Mathf.RoundToInt(_position)); // its end calls indexCallback
    }

    private void UpdateIndex()
    {
        var newIndex = Mathf.Clamp(Mathf.RoundToInt(_position), 0, children.Length - 1);
        // Only a change in the rounded index is reported.
        if (newIndex == index) return;
        index = newIndex;
        indexCallback?.Invoke(index);
    }

    private void Layout()
    {
        for (int i = 0; i < children.Length; i++)
        {
            var offset = i - _position;
            children[i].anchoredPosition = new Vector2(offset * step, 0);
            // Only cards within one step of the centre blend their scale. Example with scaleRange
            // (0.5, 1): an offset of 0 gives 1, 0.5 gives 0.75, and 1 or more gives 0.5.
            var t = Mathf.Clamp01(Mathf.Abs(offset));
            var scale = Mathf.Lerp(scaleRange.y, scaleRange.x, t);
            children[i].localScale = new Vector3(scale, scale, 1);
        }
    }
}
