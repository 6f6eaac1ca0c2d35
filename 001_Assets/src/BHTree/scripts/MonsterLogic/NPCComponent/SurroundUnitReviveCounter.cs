/*
 * Counts revivals of units inside a box around this object. It uses the same lazily created child
 * trigger as the buff counter, sized from detectRange or the AI search range. A unit entering on
 * UnitLayers with an AIController gets OnRevive hooked, and the hook is removed when it leaves.
 * Each revive adds one to reviveCount, which is reset to zero on every enable.
 */
using UnityEngine;

/// <summary>
/// 周围单位复活计数组件 ，需要挂在AI单位上
/// </summary>
public class SurroundUnitReviveCounter : MonoBehaviour
{
    [HideInInspector]
    public int reviveCount;
    [Tooltip("override detect range by atk range")]
    public bool bUseAtkRange;
    public Vector2 detectRange;
    public LayerMask UnitLayers;
    protected TriggerEvent triggerEvent;

    private GameObject childTrigger;

    private GameObject ChildTrigger
    {
        get
        {
            if (childTrigger == null)
            {
                childTrigger = new GameObject("ReviveCounterRange");
                childTrigger.transform.parent = transform;
                childTrigger.transform.position = transform.position + Vector3.up * 0.5F;
                childTrigger.AddComponent<BoxCollider2D>();
            }
            return childTrigger;
        }
    }

    private void Start()
    {
        SetRange();

        triggerEvent = ChildTrigger.AddComponent<TriggerEvent>();
        triggerEvent.TriggerEnter2D += TriggerEnterAction;
        triggerEvent.TriggerExit2D += TriggerExitAction;
    }

    private void OnEnable()
    {
        reviveCount = 0;
    }

    public void SetRange()
    {
        var box = ChildTrigger.GetComponent<BoxCollider2D>();
        // Only x and y of the child's scale are set from the range; z stays 1.
        var temp = new Vector3(1F, 1F, 1F);
        if (bUseAtkRange && TryGetComponent<AIController>(out var ai))
        {
            var range = ai.GetSearchRange();
            temp.x = range.x;
            temp.y = range.y;
        }
        else
        {
            temp.x = detectRange.x;
            temp.y = detectRange.y;
        }
        box.transform.localScale = temp;
        box.enabled = true;
        box.isTrigger = true;
    }

    public void TriggerEnterAction(Collider2D col)
    {
        // The layer passes only if its bit is already in UnitLayers, because OR-ing it in must
        // leave the mask unchanged.
        if ((UnitLayers | 1 << col.gameObject.layer) == UnitLayers && col.TryGetComponent<AIController>(out var ai))
        {
            ai.OnRevive += OnReviveAction;
        }
    }

    public void TriggerExitAction(Collider2D col)
    {
        if ((UnitLayers | 1 << col.gameObject.layer) == UnitLayers && col.TryGetComponent<AIController>(out var ai))
        {
            ai.OnRevive -= OnReviveAction;
        }
    }

    public void OnReviveAction()
    {
        // One shared total covers every hooked unit; nothing shown here lowers it except the reset
        // in OnEnable.
        reviveCount++;
    }

    private void OnDestroy()
    {
        if (triggerEvent != null)
        {
            triggerEvent.TriggerEnter2D -= TriggerEnterAction;
            triggerEvent.TriggerExit2D -= TriggerExitAction;
        }
    }
}
