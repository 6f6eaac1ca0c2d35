using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// 撤销注销申请入参
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class CancelDeactivationRequestArgs 
    {
    /// <summary>
    /// 注销账户token
    /// </summary>
    [Preserve]
    [JsonProperty("deactivationToken", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string DeactivationToken { get; set; } = default!;

    }

}
