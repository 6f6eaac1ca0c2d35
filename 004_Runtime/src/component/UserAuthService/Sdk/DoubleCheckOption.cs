using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// 二次校验配置项
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class DoubleCheckOption 
    {
    /// <summary>
    /// 密码验证
    /// </summary>
    [Preserve]
    [JsonProperty("password", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Password { get; set; }

    /// <summary>
    /// 验证方式
    /// </summary>
    [Preserve]
    [JsonProperty("verificationBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public LoginType VerificationBy { get; set; }

    /// <summary>
    /// 验证码
    /// </summary>
    [Preserve]
    [JsonProperty("verificationCode", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string VerificationCode { get; set; }

    }
}
