using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

#pragma warning disable // Disable all warnings

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// Apple Game Center 账户信息
    /// </summary>
    [Preserve]
    public partial struct AppleGameCenterProfile
    {
        /// <summary>
        /// Player ID
        /// </summary>
        [Preserve]
        [JsonProperty("playerId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string PlayerId;
        
        /// <summary>
        /// team player id
        /// </summary>
        [Preserve]
        [JsonProperty("teamPlayId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string TeamPlayerId;
    }
}
