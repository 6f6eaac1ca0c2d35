/*
 * Which anti-addiction check applies, written to JSON by name: a third-party channel's own check,
 * or one of two named regional policies.
 */
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    [Preserve]
    public enum AntiAddictionCheckPolicy
    {
        ThirdPartyChannel = 0,

        //中台国内 
        BraroNiaChinaMainland = 1,

        //越南
        BraroNiaVietnam = 2
    }
}
