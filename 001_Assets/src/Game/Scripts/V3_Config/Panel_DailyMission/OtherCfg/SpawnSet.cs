/*
 * When the initial land is generated, has a chance to place one special land piece with a prop on
 * it, on the top or bottom row of the land grid.
 */
using UnityEngine;

public class SpawnSet : MonoBehaviour
{
    /// <summary>
    /// Static, so across all instances at most one set spawns until an instance is destroyed and
    /// clears it.
    /// </summary>
    private static bool bSetSpawned;
    public float setSpawnPossibility = 0.01f;
    public Transform SetLandPrefab;
    public Transform @set;

    private void Awake()
    {
        LandGenerator.OnSpawnInitLand += OnSpawnSet;
    }

    private void OnDestroy()
    {
        LandGenerator.OnSpawnInitLand -= OnSpawnSet;
        bSetSpawned = false;
    }

    private void OnSpawnSet()
    {
        if (SetLandPrefab && !bSetSpawned)
        {
            if (Random.value < setSpawnPossibility)
            {
                Vector3 centerPos = LandManager.Instance.BG.position - LandManager.Instance.CenterLandPos;

                Vector3 landDist = LandManager.Instance.LandDist;
                Vector3 mapSize = LandManager.Instance.BG.localScale - landDist;
                // Grid index bounds, truncated toward zero. Example: BG scale x 50, LandDist x 10
                // and centerPos x 0 give mapSize x 40, maxPos.x 2 and minPos.x -2. Random.Range's
                // exclusive upper bound then keeps x in -2..1.
                Vector2Int maxPos = new Vector2Int((int)((mapSize.x / 2 + centerPos.x) / landDist.x), (int)((mapSize.y / 2 + centerPos.y) / landDist.y));
                Vector2Int minPos = new Vector2Int((int)((centerPos.x - mapSize.x / 2) / landDist.x), (int)((centerPos.y - mapSize.y / 2) / landDist.y));

                // set position in top or bottom end
                int x = Random.Range(minPos.x, maxPos.x);
                int y = Random.Range(minPos.y, maxPos.y);

                Vector2 setPos = Random.value > 0.5f ? new Vector2(x, maxPos.y) : new Vector2(x, minPos.y);
                // Converts the grid indices back to world space relative to the centre land, then
                // snaps the result to the grid.
                setPos = Vector3.Scale( setPos, landDist) + LandManager.Instance.CenterLandPos;
                setPos = LandManager.Instance.SnapToGridPos(setPos);

                var farmEnd = GameManager.Instance.Spawn(SetLandPrefab.gameObject, setPos);

                // The prop is placed at the spawned land's first child, not at setPos.
                @set = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.mt_set), farmEnd.GetChild(0).position);
                LandManager.Instance.occupiedPos.Add(setPos);
                bSetSpawned = true;
            }
        }
    }
}
