using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class GetFusionAuthTokenArgs 
    {
    /// <summary>
    /// 包名
    /// </summary>
    [Preserve]
    [JsonProperty("packageName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string PackageName { get; set; }

    /// <summary>
    /// 平台
    /// </summary>
    [Preserve]
    [JsonProperty("platform", Required = Required.Always)]
    public string Platform { get; set; } = default!;

    }
}
