using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Questionnaire.V1
{
    [Preserve]
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class QuestionnaireInfo
    {
        private string _Url;

        [Preserve]
        [JsonProperty("url", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get { return _Url; } set { _Url = value; } }

    }
}
