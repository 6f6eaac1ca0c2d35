/*
 * Empty MonoBehaviour with no fields or methods; it adds no behavior of its own.
 */
using UnityEngine;

public class ForceEnableRaycast : MonoBehaviour
{
    
}
