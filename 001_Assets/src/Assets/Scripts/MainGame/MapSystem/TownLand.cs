/*
 * Reports a land's axis-aligned bounds, centred on its position, with a fixed size.
 */
using UnityEngine;

public class TownLand : MonoBehaviour
{
    public Vector3 Size;

    public Bounds GetBound()
    {
        return new Bounds(transform.position, Size);
    }
}
