/*
 * Ferries a unit over non-walkable ground to land. LoadPassager parents the unit to the spray,
 * hides it, freezes it and stores the reference point. While it carries a unit, Update aims at the
 * available land position closest to that point. It raycasts toward that position against
 * BoardLayer and moves to just past the hit. UnloadPassager restores the unit on free land and
 * despawns the spray.
 */
using Framework.Physics;
using UnityEngine;

public class Spray : Prop
{
    public float MoveSpeed = 10;
    public LayerMask BoardLayer;

    /// <summary>
    /// Null means idle; Update does nothing until LoadPassager sets this.
    /// </summary>
    private Transform passager;
    private RaycastHit2D hit;
    private Vector3 landCenter;
    private Vector3 closeLandPos;

    

    private void Update()
    {
        if (passager)
        {
            // Recomputed every frame from the fixed landCenter, so the facing can change while the
            // stored hit stays.
            closeLandPos = LandManager.Instance.GetClosestAvailLandPos(landCenter);

            var dir = (closeLandPos - landCenter).normalized;
            transform.LookUp2D(-dir);

            if ((!hit || !hit))
            {
                // Retried each frame until the ray hits something; the spray does not move before
                // that.
                hit = EasyPhysics.Raycast(transform.position, dir, 200, layerMask: BoardLayer);
            }
            else
            {
                // The target lies one unit past the hit point along the direction.
                var targetPos = (Vector3)hit.point + dir;
                transform.position = Vector3.MoveTowards(transform.position, targetPos, MoveSpeed * Time.deltaTime);

                // Unloads within about 0.63 units of the target (squared 0.4), on reaching
                // walkable ground, or when the passenger is dead.
                if (Vector3.SqrMagnitude(transform.position - targetPos) <= 0.4f ||
                    LandManager.Instance.IsAvailWalkPos(transform.position) ||
                    !passager.GetComponent<HPComponent>().IsAlive())
                {
                    UnloadPassager();
                }
            }
        }
    }

    public void LoadPassager(Transform passager, Vector3 spawnPos)
    {
        this.passager = passager;
        passager.SetParent(transform);
        passager.localPosition = Vector2.down * 0.1f;
        landCenter = spawnPos;
        foreach (var re in passager.GetComponentsInChildren<Renderer>())
        {
            // Hidden, with kinematic physics and a disabled collider, so it rides along without
            // being drawn or colliding.
            re.enabled = false;
        }
        var rigid = passager.GetComponent<Rigidbody2D>();
        rigid.isKinematic = true;

        var col = passager.GetComponent<Collider2D>();
        col.enabled = false;
    }

    public void UnloadPassager()
    {
        foreach (var re in passager.GetComponentsInChildren<Renderer>())
        {
            re.enabled = true;
        }
        var rigid = passager.GetComponent<Rigidbody2D>();
        rigid.isKinematic = false;
        var col = passager.GetComponent<Collider2D>();
        col.enabled = true;

        passager.rotation = Quaternion.identity;

        passager.position = LandManager.Instance.GetClosestAvailLandPos(passager.position, bTotalEmpty: true);
        // Moved back under the spray's parent before the spray despawns.
        passager.SetParent(transform.parent);
        passager = null;
        // Cleared so a reused spray raycasts again.
        hit = new();
        GameManager.Instance.Despawn(transform);
    }
}
