// Components told by GameManager.Spawn/Despawn when their pooled object is taken from or returned to the pool.
public interface ISpawnable
{
    void OnSpawn();
    void OnDespawn();
}
