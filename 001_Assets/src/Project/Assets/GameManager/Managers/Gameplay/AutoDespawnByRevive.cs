/*
 * Returns this effect to the pool when its barrack's servant revives, unsubscribing first so a
 * later revive does not call it again.
 */
using UnityEngine;

/// <summary>
/// 兵营的奴仆复活时回收（复活前留下的毒雾/减速场）
/// </summary>
public class AutoDespawnByRevive : MonoBehaviour
{
    [HideInInspector] public CraftBarrack barrack;

    public void OnServantRevive(Servant sv)
    {
        if (barrack)
        {
            barrack.OnServantRivive -= OnServantRevive;
            barrack = null;
        }
        if (gameObject.activeSelf)
            GameManager.Instance.Despawn(transform);
    }
}
