/*
 * Plain data holder pairing an EPropId with a count (default 1) and a requirement display mode.
 */
using UnityEngine;
using Builtin.Interface;

public class FItemStatus
{
    public enum EShowRequirementMethod
    {
        None,
        Current,
        CurrentDivideTotal
    }

    public EShowRequirementMethod bShowRequirement { get; set; }
    public EPropId id { get; set; } = EPropId.none;
    public int num { get; set; } = 1;
}
