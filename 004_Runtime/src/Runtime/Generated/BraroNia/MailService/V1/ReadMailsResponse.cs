namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute]
    public partial class ReadMailsResponse {
        
        private MailErrCode _errCode;
        
        private System.Collections.Generic.List<System.Guid> _failedMailBoxIds;
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("errCode", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public MailErrCode ErrCode {
            get {
                return this._errCode;
            }
            set {
                this._errCode = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("failedMailBoxIds", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public System.Collections.Generic.List<System.Guid> FailedMailBoxIds {
            get {
                return this._failedMailBoxIds;
            }
            set {
                this._failedMailBoxIds = value;
            }
        }
    }
}
