/*
 * Empty shared base that puts every derived component on Odin's SerializedMonoBehaviour.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public abstract class BaseMonoBehaviour : SerializedMonoBehaviour
{
}
