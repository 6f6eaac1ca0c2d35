/*
 * Gives every login type class a string Type serialized under the "type" key.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    public interface IGrantType
    {
        [JsonProperty("type")]
        string Type { get; set; }
    }
}
