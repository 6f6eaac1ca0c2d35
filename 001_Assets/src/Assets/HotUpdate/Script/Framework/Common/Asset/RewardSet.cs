/*
 * Asset holding a list of EPropId rewards, serialized through Odin's SerializedScriptableObject.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "RewardSet", menuName = "ScriptableObjects/RewardSet")]
public class RewardSet : SerializedScriptableObject
{
    public List<EPropId> rewards;
}
