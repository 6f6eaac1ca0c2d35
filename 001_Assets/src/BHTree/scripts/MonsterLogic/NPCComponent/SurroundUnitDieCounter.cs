/*
 * Counts deaths among units of the UnitLayers layers while they are inside a box trigger around
 * the host. A child "DieCounterRange" holding a BoxCollider2D is created on first use and sized by
 * SetRange. Start adds a TriggerEvent whose callbacks subscribe OnDieAction to a unit's
 * HPComponent.OnDie when the unit enters and unsubscribe it when the unit leaves. Each death
 * raises OnUnitDie and increments deadCount, which OnEnable resets to zero.
 */
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

/// <summary>
/// 周围敌人死亡计数组件 ，需要挂在AI单位上
/// </summary>
public class SurroundUnitDieCounter : MonoBehaviour
{
    [HideInInspector]
    public int deadCount;
    [Tooltip("override detect range by atk range")]
    public bool bUseAtkRange;
    public Vector2 absorbSoulRange;
    public LayerMask UnitLayers;
    protected TriggerEvent triggerEvent;
    public UnityAction<FHitInfo> OnUnitDie;

    private GameObject childTrigger;

    /// <summary>
    /// Creating the child on first access lets SetRange be called before Start without a null
    /// check.
    /// </summary>
    private GameObject ChildTrigger
    {
        get
        {
            if (childTrigger == null)
            {
                childTrigger = new GameObject("DieCounterRange");
                childTrigger.transform.parent = transform;
                // Places the child half a unit above the host in world space.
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
        deadCount = 0;
    }

    public void SetRange()
    {
        var box = ChildTrigger.GetComponent<BoxCollider2D>();
        var temp = new Vector3(1F,1F,1F);
        if (bUseAtkRange && TryGetComponent<AIController>(out var ai))
        {
            // The size is used as the local scale as is, without dividing by the parent's lossy
            // scale, so the box's world size also scales with the host.
            var range = ai.GetSearchRange();
            temp.x = range.x;
            temp.y = range.y;
        }
        else
        {
            temp.x = absorbSoulRange.x;
            temp.y = absorbSoulRange.y;
        }
        box.transform.localScale = temp;
        box.enabled = true;
        box.isTrigger = true;
    }
    
    public void TriggerEnterAction(Collider2D col)
    {
        if ((UnitLayers | 1 << col.gameObject.layer) == UnitLayers)
        {
            // Only units with an HPComponent can be counted; other colliders on matching layers
            // are ignored.
            var hp = col.GetComponent<HPComponent>();
            if (hp != null)
            {
                hp.OnDie += OnDieAction;
            }
        }
    }

    public void TriggerExitAction(Collider2D col)
    {
        if ((UnitLayers | 1 << col.gameObject.layer) == UnitLayers)
        {
            var hp = col.GetComponent<HPComponent>();
            if (hp != null)
            {
                hp.OnDie -= OnDieAction;
            }
        }
    }

    public void OnDieAction(FHitInfo info)
    {
        OnUnitDie?.Invoke(info);
        deadCount ++;
    }

    /// <summary>
    /// Detaches only from the trigger events; any HPComponent.OnDie subscriptions that are still
    /// active are not removed here.
    /// </summary>
    private void OnDestroy()
    {
        if (triggerEvent != null)
        {
            triggerEvent.TriggerEnter2D -= TriggerEnterAction;
            triggerEvent.TriggerExit2D -= TriggerExitAction;
        }
    }
}
