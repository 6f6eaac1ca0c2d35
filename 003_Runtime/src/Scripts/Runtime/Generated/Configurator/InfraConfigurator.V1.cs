#pragma warning disable 1573 // Parameter '...' has no matching param tag in the XML comment for ...
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member '...'
#pragma warning disable 8073 // The result of the expression is always 'false' since a value of type 'T' is never equal to 'null' of type 'T?'
#pragma warning disable 3016 // Arrays as attribute arguments is not CLS-compliant
#pragma warning disable 8603 // Possible null reference return.

namespace BraroNia.Configurator.V1 {

    /// <summary>
    /// 配置信息
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.0.8.0 (NJsonSchema v11.0.1.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class ConfigurationInfo
    {

        private string _gameVersion;
        private string _configurations;

        /// <summary>
        /// 配置的游戏版本
        /// </summary>
        [Newtonsoft.Json.JsonProperty("gameVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string GameVersion
        {
            get { return _gameVersion; }
            set { _gameVersion = value; }
        }

        /// <summary>
        /// 配置内容，不定类型JSON
        /// </summary>
        [Newtonsoft.Json.JsonProperty("configurations", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string Configurations
        {
            get { return _configurations; }
            set { _configurations = value; }
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 8073
#pragma warning restore 3016
#pragma warning restore 8603
