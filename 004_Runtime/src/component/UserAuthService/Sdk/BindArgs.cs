using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class BindArgs 
    {
    /// <summary>
    /// 登录类型
    /// </summary>
    [Preserve]
    [JsonProperty("bindType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(StringEnumConverter))]
    public UniversalSdkType BindType { get; set; }

    /// <summary>
    /// 对应不同bind_type的username/password
    /// </summary>
    [Preserve]
    [JsonProperty("credential", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Credential { get; set; } = default!;

    }

}
