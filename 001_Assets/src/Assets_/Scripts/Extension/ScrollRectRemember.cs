/*
 * Keeps a ScrollRect's normalized position across a layout rebuild that moves it. StartRemember
 * saves the current position and registers this element for the layout rebuild. Rebuild marks the
 * layout dirty during the Layout pass, and LayoutComplete or GraphicUpdateComplete mark the
 * rebuild finished. Once all three flags are set, LateUpdate starts R. R clears every flag first,
 * so a saved position is restored at most once per StartRemember. If the position changed, R waits
 * four end-of-frames and then writes the saved value back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// 解决布局导致异步滑到顶部的问题
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectRemember : MonoBehaviour, ICanvasElement
{
    ScrollRect _scrollRect;

    ScrollRect scrollRect
    {
        get
        {
            if (_scrollRect == null)
            {
                _scrollRect = GetComponent<ScrollRect>();
            }

            return _scrollRect;
        }
    }

    Vector2 _normalizedPosition;
    private bool _isLayoutDirty;
    private bool _isRemembering;
    private bool _isComplete;

    void Start()
    {
        CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(this);
    }

    /// <summary>
    /// 开始记录ScrollView所处标准化位置
    /// </summary>
    public void StartRemember()
    {
        _isComplete = false;
        _isLayoutDirty = false;
        _isRemembering = true;
        // The Try variant queues this element only if it is not already queued for the current
        // rebuild.
        CanvasUpdateRegistry.TryRegisterCanvasElementForLayoutRebuild(this);
        _normalizedPosition = scrollRect.normalizedPosition;
    }

    //布局重构后 标记布局脏 任意scrollRect布局脏都会执行这里
    public void Rebuild(CanvasUpdate executing)
    {
        if (executing == CanvasUpdate.Layout) //通常Layout情况下
        {
            _isLayoutDirty = true;
        }
    }

    void LateUpdate()
    {

        // All three are needed: StartRemember was called, a Layout pass ran, and a completion
        // callback followed it.
        if (_isLayoutDirty && _isRemembering && _isComplete)
        {
            StartCoroutine(R());
        }
    }

    //延迟4帧
    IEnumerator R()
    {
        _isRemembering = false; //一次布局更新后，只进入一次
        _isComplete = false;
        _isLayoutDirty = false;
        if (scrollRect.normalizedPosition != _normalizedPosition)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            scrollRect.normalizedPosition = _normalizedPosition;
        }
    }

    #region ICanvasElement API

    Transform ICanvasElement.transform => transform;
    public void LayoutComplete()
    {
        _isComplete = true;
    }

    public void GraphicUpdateComplete()
    {
        _isComplete = true;
    }

    public bool IsDestroyed()
    {
        return this.gameObject.Equals(null);
    }

    #endregion
}
