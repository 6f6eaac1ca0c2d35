/*
 * Keeps the set of nearby units that carry any of the listed buffs. Start sizes a lazily created
 * child box trigger and subscribes to its TriggerEvent. A unit entering on UnitLayers with a
 * BuffComponent gets its add and remove buff events hooked, and each change to a listed buff
 * re-checks membership through Refresh. On exit the events are unhooked and the unit is dropped
 * from the set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 记录周围带有指定buff的单位 ，需要挂在AI单位上
/// </summary>
public class SurroundUnitHasBuffCounter : MonoBehaviour
{
    [Tooltip("override detect range by atk range")]
    public bool bUseAtkRange;
    /// <summary>
    /// The box size comes from here unless bUseAtkRange is set and an AIController on this object
    /// supplies its search range.
    /// </summary>
    public Vector2 detectRange;
    public LayerMask UnitLayers;
    public List<EBuffId> buffIds = new List<EBuffId>();
    protected TriggerEvent triggerEvent;

    [System.NonSerialized]
    public HashSet<BuffComponent> containsBuffUnitSet = new HashSet<BuffComponent>();

    private GameObject childTrigger;

    private GameObject ChildTrigger
    {
        get
        {
            // The child is created once, parented to this object and placed 0.5 units above it,
            // with a default BoxCollider2D.
            if (childTrigger == null)
            {
                childTrigger = new GameObject("HasBuffCounterRange");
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
        // The set is cleared on every enable, including the first one.
        containsBuffUnitSet.Clear();
    }

    public void SetRange()
    {
        var box = ChildTrigger.GetComponent<BoxCollider2D>();
        // Only x and y change, so z scale stays 1; scaling the child resizes its 1x1 box to the
        // chosen range, which is multiplied further by any parent scale.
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
        // OR-ing the unit's layer bit leaves the mask unchanged only when that bit is already set.
        // For example, mask 0b0100 with layer 2 stays the same and passes, while layer 3 gives
        // 0b1100 and is rejected.
        if ((UnitLayers | 1 << col.gameObject.layer) != UnitLayers || !col.TryGetComponent<BuffComponent>(out var buffComp))
            return;
        buffComp.OnAddBuff += OnBuffChanged;
        buffComp.OnRemoveBuff += OnBuffChanged;
        Refresh(buffComp);
    }

    public void TriggerExitAction(Collider2D col)
    {
        if ((UnitLayers | 1 << col.gameObject.layer) != UnitLayers || !col.TryGetComponent<BuffComponent>(out var buffComp))
            return;
        buffComp.OnAddBuff -= OnBuffChanged;
        buffComp.OnRemoveBuff -= OnBuffChanged;
        containsBuffUnitSet.Remove(buffComp);
    }

    private void OnBuffChanged(FBuff buff, BuffComponent buffComp)
    {
        // Buff changes for ids outside buffIds are ignored.
        if (buffIds.Contains(buff.id))
            Refresh(buffComp);
    }

    private void Refresh(BuffComponent buffComp)
    {
        // A unit stays in the set while any buff in InBuff has an id in buffIds.
        if (buffComp.InBuff.Exists(b => buffIds.Contains(b.id)))
            containsBuffUnitSet.Add(buffComp);
        else
            containsBuffUnitSet.Remove(buffComp);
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
