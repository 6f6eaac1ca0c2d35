using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.ServerTime.V1
{
    [Preserve]
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class UtcNowResponse
    {
        private string _Time;

        [Preserve]
        [JsonProperty("time", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Time { get { return _Time; } set { _Time = value; } }

    }
}
