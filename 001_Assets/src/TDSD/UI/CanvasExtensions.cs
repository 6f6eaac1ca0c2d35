/*
 * Extension that finds the nearest Canvas on a RectTransform's own object or its parents.
 */
using UnityEngine;

public static class CanvasExtensions
{
    /// 所在的画布（最近的父级 Canvas）
    public static Canvas GetParentCanvas(this RectTransform rectTransform) => rectTransform.GetComponentInParent<Canvas>();
}
