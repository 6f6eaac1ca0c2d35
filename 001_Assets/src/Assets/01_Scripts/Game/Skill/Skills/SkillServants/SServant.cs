/*
 * Component that passes itself to its master's RemoveSSv when disabled, skipping the call while
 * master is null.
 */
using UnityEngine;

public class SServant : MonoBehaviour
{
    [HideInInspector]
    public Master master;
    [HideInInspector]
    public Transform abroadTarget;

    private void OnDisable()
    {
        master?.RemoveSSv(this);
    }
}
