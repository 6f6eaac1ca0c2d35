/*
 * Serializable record pairing a ServerItem with its OperateType; the from note is excluded from
 * JSON.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ServerItemOperate
{
    [JsonIgnore]
    [SerializeField] public string from;
    [SerializeField] public ServerItem item { get; set; }
    [SerializeField] public OperateType op { get; set; }
}
