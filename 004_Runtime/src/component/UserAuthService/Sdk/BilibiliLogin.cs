using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// Bilibili信息
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class BilibiliProfile 
    {
    /// <summary>
    /// Bilibili对应的openid
    /// </summary>
    [Preserve]
    [JsonProperty("openId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string OpenId { get; set; }

    /// <summary>
    /// Bilibili对应的用户名
    /// </summary>
    [Preserve]
    [JsonProperty("username", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Username { get; set; }

    }

}
