using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// Apple信息
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class AppleProfile 
    {
    /// <summary>
    /// 用户unique id
    /// </summary>
    [Preserve]
    [JsonProperty("sub", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Sub { get; set; }

    }
}
