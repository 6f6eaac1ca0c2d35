/*
 * Keeps this object at its starting offset from an owner every LateUpdate, and despawns it through
 * GameManager once the owner goes inactive in the hierarchy.
 */
using UnityEngine;

/// <summary>
/// 受击特效跟随所属单位，单位消失时一起回收
/// </summary>
public class BelongTo : MonoBehaviour
{
    private Transform _owner;
    private Vector3 _offset;

    public void SetBelongToInfo(Transform owner)
    {
        _owner = owner;
        _offset = owner ? transform.position - owner.position : Vector3.zero;
    }

    private void LateUpdate()
    {
        // A destroyed or unset owner only stops the following, with no despawn.
        if (_owner == null)
            return;
        if (!_owner.gameObject.activeInHierarchy)
        {
            _owner = null;
            GameManager.Instance.Despawn(transform);
            return;
        }
        transform.position = _owner.position + _offset;
    }
}
