/*
 * A serializable pair holding a sub-distribution channel id and name. JSON uses the lowercase keys
 * "id" and "name", and Preserve keeps the members from being stripped.
 */
using System;

namespace CoreKit.Config
{
    /// <summary>
    /// 子发行通道配置
    /// </summary>
    [Serializable]
    [UnityEngine.Scripting.Preserve]
    public class SubDistroInfo
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [UnityEngine.Scripting.Preserve]
        [ConfigLabelText("子发行通道Id")]
        public string Id;//子通道编号

        [ConfigLabelText("子发行通道名字")]
        [UnityEngine.Scripting.Preserve]
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name;//子通道名字
    }
}
