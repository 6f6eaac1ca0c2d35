#pragma warning disable 1573 // Parameter '...' has no matching param tag in the XML comment for ...
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member '...'
#pragma warning disable 8073 // The result of the expression is always 'false' since a value of type 'T' is never equal to 'null' of type 'T?'
#pragma warning disable 3016 // Arrays as attribute arguments is not CLS-compliant
#pragma warning disable 8603 // Possible null reference return.

namespace BraroNia.Agreement.V1 {

    /// <summary>
    /// 条款必要信息
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class Agreement
    {

        private string _name;
        private string _url;
        private bool _isAuthorized = false;

        /// <summary>
        /// 名称
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 链接
        /// </summary>
        [Newtonsoft.Json.JsonProperty("url", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// 是否需要同意
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isAuthorized", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set { _isAuthorized = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class AgreementInfo
    {

        private string _id;
        private string _gameVersion;
        private System.Collections.Generic.ICollection<Agreement> _agreements;
        private object _modalConfig;

        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [Newtonsoft.Json.JsonProperty("gameVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string GameVersion
        {
            get { return _gameVersion; }
            set { _gameVersion = value; }
        }

        [Newtonsoft.Json.JsonProperty("agreements", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public System.Collections.Generic.ICollection<Agreement> Agreements
        {
            get { return _agreements; }
            set { _agreements = value; }
        }

        [Newtonsoft.Json.JsonProperty("modalConfig", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public object ModalConfig
        {
            get { return _modalConfig; }
            set { _modalConfig = value; }
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 8073
#pragma warning restore 3016
#pragma warning restore 8603
