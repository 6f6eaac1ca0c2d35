using CoreKit.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// 编辑用户信息入参
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [Preserve]
    public partial class EditUserProfileArgs 
    {
    /// <summary>
    /// 需要更新的信息，对应字段value微空代表不更新该字段
    /// </summary>
    [Preserve]
    [JsonProperty("updateInput", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public PasswordAuthUpdateInput UpdateInput { get; set; }

    /// <summary>
    /// 二次校验入参，如果用户已设置二次校验，需传入
    /// </summary>
    [Preserve]
    [JsonProperty("doubleCheck", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public DoubleCheckOption DoubleCheck { get; set; }

    }

}
