/*
 * Reads a gateway error body with Newtonsoft.Json from the ok, errorCode and message fields.
 * FromJson lets malformed JSON throw.
 */
using Newtonsoft.Json;

namespace BraroNia.Services.Accounts {
    public class GatewayException {
        [JsonProperty("ok")]
        public bool Ok { get; set; }

        [JsonProperty("errorCode")]
        public GatewayErrorCode ErrorCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public static GatewayException FromJson(string json) {
            return JsonConvert.DeserializeObject<GatewayException>(json);
        }

        /// <summary>
        /// Only JsonException is caught. A JSON literal null makes deserialization return null, so
        /// this returns false as well.
        /// </summary>
        public static bool TryParse(string json, out GatewayException result){
            try {
                result = JsonConvert.DeserializeObject<GatewayException>(json);
                return result != null;
            } catch(JsonException e) {
                result = null;
                return false;
            }
        } 
    }
}
