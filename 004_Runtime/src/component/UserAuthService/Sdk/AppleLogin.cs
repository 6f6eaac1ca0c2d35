using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// Apple登录参数
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class AppleLogin 
    {
    /// <summary>
    /// Apple Id Token
    /// </summary>
    [Preserve]
    [JsonProperty("identityToken", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string IdentityToken { get; set; }

    }

}
