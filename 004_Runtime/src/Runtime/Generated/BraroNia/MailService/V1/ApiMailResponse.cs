namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute]
    public partial class ApiMailResponse {
        
        private ApiMailBoxResponse _mailBox;
        
        private bool _isRead;
        
        private bool _isAccepted;
        
        private MailTag _tag;
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("mailBox", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public ApiMailBoxResponse MailBox {
            get {
                return this._mailBox;
            }
            set {
                this._mailBox = value;
            }
        }
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("isRead", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsRead {
            get {
                return this._isRead;
            }
            set {
                this._isRead = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("isAccepted", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public bool IsAccepted {
            get {
                return this._isAccepted;
            }
            set {
                this._isAccepted = value;
            }
        }
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("tag", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public MailTag Tag {
            get {
                return this._tag;
            }
            set {
                this._tag = value;
            }
        }
    }
}
