/*
 * Relays this object's 2D trigger enter and exit callbacks to whatever delegates are assigned, and
 * does nothing when none are.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 把子物体上的触发器事件转给挂载者（周围单位计数组件用）
/// </summary>
public class TriggerEvent : MonoBehaviour
{
    public UnityAction<Collider2D> TriggerEnter2D;
    public UnityAction<Collider2D> TriggerExit2D;

    private void OnTriggerEnter2D(Collider2D col)
    {
        TriggerEnter2D?.Invoke(col);
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        TriggerExit2D?.Invoke(col);
    }
}
