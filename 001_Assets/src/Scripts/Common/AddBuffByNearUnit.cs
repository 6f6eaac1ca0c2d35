/*
 * Keeps one buff on this unit while any collider on the chosen layers overlaps a square box around
 * it, checking every third fixed frame and removing the buff once the box is empty.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class AddBuffByNearUnit : SerializedMonoBehaviour
{
    public FBuffOvrdInfo buffInfo;
    public float range;
    public LayerMask unitLayer;
    Collider2D[] _cols;

    BuffComponent _buffComp;
    private void Awake()
    {
        _cols = new Collider2D[20];
        _buffComp = GetComponent<BuffComponent>();
    }

    FBuff _addedBuff;
    private void FixedUpdate()
    {
        if (GameManager.Instance.fixedFrameCount % 3 != 0)
            return;
        int num =  Physics2D.OverlapBoxNonAlloc(
            transform.position + Vector3.up * 0.5f, range * Vector2.one,
            0, _cols, unitLayer);
        // The null check stops the buff from stacking: it is added once when the box first finds a
        // unit, and kept until no unit is found.
        if (num > 0 && _addedBuff == null) {
            _addedBuff = _buffComp.AddBuff(buffInfo, new FHitInfo());
        }
        else if (num <= 0) {
            _buffComp.RemoveBuff(_addedBuff);
            _addedBuff = null;
        }
    }
}
