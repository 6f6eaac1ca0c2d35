/*
 * A dimming overlay that sits on top of a canvas and raises its onClick. When the static isPass is
 * set, it also re-sends pointer down, up, click and submit events to the objects beneath it.
 * GetPassMask keeps one mask per canvas in a static dictionary, and builds a new one when none
 * exists or the stored one was destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PassMask : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Keyed by canvas; a destroyed mask tests false and is replaced on the next GetPassMask call.
    /// </summary>
    private static readonly Dictionary<Canvas, PassMask> CanvasPassMasks = new();
    /// <summary>
    /// Shared by every mask; when it is false, masks still block input and raise onClick but
    /// forward nothing.
    /// </summary>
    public static bool isPass;

    public UnityEvent onClick = new();

    public static PassMask GetPassMask(Canvas canvas)
    {
        if (CanvasPassMasks.ContainsKey(canvas) && CanvasPassMasks[canvas])
        {
            return CanvasPassMasks[canvas];
        }

        var passMaskObject = new GameObject("PassMask");
        var img = passMaskObject.AddComponent<Image>();
        var col = Color.black;
        col.a = 0.75f;
        img.color = col;
        var passMask = passMaskObject.AddComponent<PassMask>();
        if (!passMask.gameObject.TryGetComponent<RectTransform>(out var rectTransform))
        {
            rectTransform = passMask.gameObject.AddComponent<RectTransform>();
        }
        passMask.transform.SetParent(canvas.transform);
        rectTransform.localScale = Vector3.one;
        rectTransform.localPosition = Vector3.zero;
        // Placed last so it draws above the canvas's other children, and sized to match the
        // canvas.
        rectTransform.SetAsLastSibling();
        rectTransform.sizeDelta = canvas.GetComponent<RectTransform>().sizeDelta;

        CanvasPassMasks[canvas] = passMask;

        return passMask;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!transform.gameObject.activeSelf)
            return;
        
        // onClick fires whether or not forwarding is on.
        onClick.Invoke();
        PassEvent(eventData, ExecuteEvents.submitHandler);
        PassEvent(eventData, ExecuteEvents.pointerClickHandler);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!transform.gameObject.activeSelf)
            return;
        
        PassEvent(eventData, ExecuteEvents.pointerDownHandler);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!transform.gameObject.activeSelf)
            return;
        
        PassEvent(eventData, ExecuteEvents.pointerUpHandler);
    }

    private void OnEnable()
    {
        // Moves the mask back on top each time it is re-enabled.
        transform.SetAsLastSibling();
    }

    private static void PassEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function)
        where T : IEventSystemHandler
    {
        if (!isPass)
            return;

        var raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(data, raycastResults);
        var current = data.pointerCurrentRaycast.gameObject;
        var count = 0;
        // Skips the object the pointer is currently over and delivers the event to at most the
        // next two hits, in raycast order.
        for (var i = 0; i < raycastResults.Count; i++)
        {
            if (current != raycastResults[i].gameObject)
            {
                ExecuteEvents.Execute(raycastResults[i].gameObject, data, function);

                if (count == 1)
                    break;

                count++;
            }
        }
    }
}
