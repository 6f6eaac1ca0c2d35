/*
 * Counts units of the UnitLayers layers that stand inside a box trigger around an AI unit. Start
 * builds a child "CounterRange" with a kinematic Rigidbody2D, a trigger BoxCollider2D and a
 * TriggerEvent whose enter and exit callbacks change unitCount and then raise OnUnitEnter or
 * OnUnitExit followed by OnUpdate. When the AI raises OnModRange and bUseAtkRange is set, the box
 * is resized from the AI's search bound. A SetTriggerActive call made before Start is only stored,
 * and Start applies it by deactivating the new child.
 */
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

/// <summary>
/// 计算周围单位数量组件 ，需要挂在AI单位上，单位层变化之前先调用SetTriggerActive
/// </summary>
public class SurroundUnitCounter : MonoBehaviour
{
    [Tooltip("override detect range by atk range")]
    public bool bUseAtkRange;
    public Vector3 range;
    public LayerMask UnitLayers;
    public LayerMask detectorLayer;
    protected TriggerEvent triggerEvent;

    private AIController ai;
    public UnityAction<GameObject> OnUnitEnter;
    public UnityAction<GameObject> OnUnitExit;

    public UnityAction OnUpdate;

    [System.NonSerialized]
    public int unitCount;
    
    /// <summary>
    /// Set by SetTriggerActive when it runs before Start has created the trigger; Start reads it
    /// and then clears it.
    /// </summary>
    private bool initTriggerEventToFalse;
    private void Start()
    {
        ai = GetComponent<AIController>();

        //add a child to host a trigger
        var child = new GameObject("CounterRange");
        var layerIndex = 0;
        while (((uint)detectorLayer.value >> layerIndex) > 1) layerIndex++;
        child.layer = layerIndex;
        child.transform.parent = transform;
        child.transform.localPosition = Vector3.up * 0.5F;
        var rb = child.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        var box = child.AddComponent<BoxCollider2D>();
        box.enabled = true;
        box.isTrigger = true;
        var temp = new Vector3(1F,1F,1F);
        if (bUseAtkRange)
        {
            var size = ai.AtkRange + Vector3.one * ai.AtkRangeOffset;
            // Dividing by the parent's world scale makes the box's world size equal the wanted
            // size. For example, a size of 4 with a parent scale of 2 gives a local scale of 2.
            temp.x = size.x / box.transform.parent.lossyScale.x;
            temp.y = size.y / box.transform.parent.lossyScale.y;
        }
        else
        {
            temp.x = range.x / box.transform.parent.lossyScale.x;
            temp.y = range.y / box.transform.parent.lossyScale.y;
        }

        box.transform.localScale = temp;
        triggerEvent = child.AddComponent<TriggerEvent>();
        triggerEvent.TriggerEnter2D += TriggerEnterAction;
        triggerEvent.TriggerExit2D += TriggerExitAction;
        ai.OnModRange += OnModRange;

        // Start is where the child first exists, so a deactivation stored earlier can only be
        // applied here.
        if (initTriggerEventToFalse)
        {
            triggerEvent.gameObject.SetActive(false);
            initTriggerEventToFalse = false;
        }
    }

    public void SetTriggerActive(bool active)
    {
        if (triggerEvent == null)
        {
            initTriggerEventToFalse = true;
            return;
        }
        triggerEvent.gameObject.SetActive(active);
    }
    
    private void OnModRange()
    {
        if (!bUseAtkRange)
            return;
        // Finds the box by the child's name, so it depends on Start having run and on the
        // "CounterRange" name staying unchanged.
        var box = transform.Find("CounterRange").GetComponent<BoxCollider2D>();
        var temp = new Vector3(1F,1F,1F);
        var rg = ai.GetSearchBound().size;
        temp.x = rg.x / box.transform.parent.lossyScale.x;
        temp.y = rg.y / box.transform.parent.lossyScale.y;
        box.transform.localScale = temp;
    }

    public void TriggerEnterAction(Collider2D col)
    {
        // OR-ing in the collider's layer bit leaves the mask unchanged only when that bit is
        // already set. For example, layer 9 passes only if bit 9 is in UnitLayers.
        if ((UnitLayers | 1 << col.gameObject.layer) == UnitLayers)
        {
            unitCount++;
            OnUnitEnter?.Invoke(col.gameObject);
            OnUpdate?.Invoke();
        }
    }

    public void TriggerExitAction(Collider2D col)
    {
        if ((UnitLayers | 1 << col.gameObject.layer) == UnitLayers)
        {
            unitCount--;
            OnUnitExit?.Invoke(col.gameObject);
            OnUpdate?.Invoke();
        }
    }
}
