#pragma warning disable 1573 // Parameter '...' has no matching param tag in the XML comment for ...
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member '...'
#pragma warning disable 8073 // The result of the expression is always 'false' since a value of type 'T' is never equal to 'null' of type 'T?'
#pragma warning disable 3016 // Arrays as attribute arguments is not CLS-compliant
#pragma warning disable 8603 // Possible null reference return.

namespace BraroNia.GiftCode.V1 {

    /// <summary>
    /// 兑换结果
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class ExchangeReply
    {
        private System.Guid _id;
        private string _content;

        /// <summary>
        /// 兑换码ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public System.Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 兑换内容，通常是邮件附件，只列出distro中的道具或服务，不包含通用游戏道具
        /// </summary>
        [Newtonsoft.Json.JsonProperty("content", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 8073
#pragma warning restore 3016
#pragma warning restore 8603
