/*
 * Holds, per bridge object, an inspector-editable list of the land transforms it joins.
 */
using System.Collections.Generic;
using UnityEngine;

public class TownBridge : MonoBehaviour
{
    public List<Transform> ConnectLands = new List<Transform>();
}
