namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute]
    public partial class DeleteMailsRequest {
        
        private System.Collections.Generic.List<System.Guid> _mailBoxIds;
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("mailBoxIds", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.List<System.Guid> MailBoxIds {
            get {
                return this._mailBoxIds;
            }
            set {
                this._mailBoxIds = value;
            }
        }
    }
}
