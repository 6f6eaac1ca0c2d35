/*
 * Serializable data for one curve key: its time and value, its tangents and weights, and its
 * weighted mode.
 */
using UnityEngine;

[System.Serializable]
public class CustomKeyframe
{
    public float time;
    public float value;
    public WeightedMode weightedMode;
    public float inTangent;
    public float outTangent;
    public float inWeight;
    public float outWeight;
}
