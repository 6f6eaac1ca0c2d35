using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Questionnaire.V1
{
    [Preserve]
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AnswerStatusReply
    {
        private bool _Answered;

        [Preserve]
        [JsonProperty("answered", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool Answered { get { return _Answered; } set { _Answered = value; } }

    }
}
