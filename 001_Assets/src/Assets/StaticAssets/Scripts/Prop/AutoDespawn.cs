/*
 * Returns its object to the GameManager pool a fixed time after each enable.
 */
using UnityEngine;

/// <summary>
/// 生成后经过 DespawnAfterSecond 秒自动回收到对象池
/// </summary>
public class AutoDespawn : MonoBehaviour
{
    public float DespawnAfterSecond = 1f;
    private float _elapsed;

    private void OnEnable()
    {
        _elapsed = 0;
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed >= DespawnAfterSecond)
        {
            // A huge negative value keeps Update from despawning again until OnEnable resets it.
            _elapsed = float.MinValue;
            GameManager.Instance.Despawn(transform);
        }
    }
}
