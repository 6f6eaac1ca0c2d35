/*
 * Asset mapping EPropId values to strings, serialized as a dictionary through Odin's
 * SerializedScriptableObject.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "PropsData", menuName = "ScriptableObjects/PropsData")]
public class PropsData : SerializedScriptableObject
{
    public Dictionary<EPropId, string> idPropPathDict;
}
