/*
 * JSON model of a distribution's login and new-player gates, each with a deny message. Properties
 * absent from the JSON keep the field defaults below.
 */
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Services.Core
{
    public class DistroSetting
    {
        /// <summary>
        /// Both gates start open, so a payload that omits them allows login and new players.
        /// </summary>
        private bool _AllowLogin = true;
        /// <summary>
        /// Messages start empty rather than null, so reading one before any JSON is applied gives
        /// an empty string.
        /// </summary>
        private string _LoginDenyMessage = string.Empty;
        private bool _AllowNewPlayer = true;
        private string _NewPlayerDenyMessage = string.Empty;

        [Preserve]
        [JsonProperty("allowLogin", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool AllowLogin { get { return _AllowLogin; } set { _AllowLogin = value; } }

        [Preserve]
        [JsonProperty("loginDenyMessage", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string LoginDenyMessage { get { return _LoginDenyMessage; } set { _LoginDenyMessage = value; } }

        [Preserve]
        [JsonProperty("allowNewPlayer", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool AllowNewPlayer { get { return _AllowNewPlayer; } set { _AllowNewPlayer = value; } }

        [Preserve]
        [JsonProperty("newPlayerDenyMessage", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string NewPlayerDenyMessage { get { return _NewPlayerDenyMessage; } set { _NewPlayerDenyMessage = value; } }
    }
}
