/*
 * Forwards 2D trigger enter and exit events to whatever handlers a board assigns, and keeps its
 * collider enabled only while the parent building is established.
 */
using UnityEngine;
using UnityEngine.Events;

public class LandBuffDetector : MonoBehaviour
{
    public UnityAction<Collider2D> OnColEnter;
    public UnityAction<Collider2D> OnColExit;

    private Building building;
    private Collider2D col;
    #region Event Func
    void OnEnable()
    {
        if (!building)
        {
            building = GetComponentInParent<Building>();
        }
        if (!col)
        {
            col = GetComponent<Collider2D>();
        }
    }

    void Update()
    {
        if (building)
        {
            // Checked every frame, so the area stops detecting as soon as the building is
            // unestablished.
            col.enabled = building.bEstablished;
        }
    }

    /// <summary>
    /// 有碰撞体进入trigger范围
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        OnColEnter?.Invoke(collision);
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        OnColExit?.Invoke(collision);
    }
    #endregion
}
