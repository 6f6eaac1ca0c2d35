/*
 * Mirrors the game settings shape for a remote response: id, name, version and a list of
 * distribution channels under "distros", where GameConfig holds a single "distro".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// Keys come from JsonProperty, so renaming a C# property does not change the JSON shape.
    /// </summary>
    [Serializable]
    [Preserve]
    public class GameConfigsFromRemote
    {
        /// <summary>
        /// 游戏唯一标识
        /// </summary>
        [Preserve]
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 游戏名称
        /// </summary>
        [Preserve]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 游戏版本
        /// </summary>
        [Preserve]
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 发行通道组
        /// </summary>
        [Preserve]
        [JsonProperty("distros")]
        public List<DistroInfo> Distros { get; set; }
    }
}
