namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute]
    public partial class ApiMailBoxResponse {
        
        private System.Guid _mailBoxId;
        
        private string _title;
        
        private string _content;
        
        private string _sender;
        
        private System.DateTimeOffset _sendTime;
        
        private System.Collections.Generic.List<Attachment> _attachments;
        
        private System.Nullable<System.DateTimeOffset> _expiredAt;
        
        private System.Collections.Generic.List<string> _code;
        
        private System.Collections.Generic.List<string> _customFields;
        
        [Newtonsoft.Json.JsonPropertyAttribute("mailBoxId", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public System.Guid MailBoxId {
            get {
                return this._mailBoxId;
            }
            set {
                this._mailBoxId = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("title", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public string Title {
            get {
                return this._title;
            }
            set {
                this._title = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("content", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public string Content {
            get {
                return this._content;
            }
            set {
                this._content = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sender", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public string Sender {
            get {
                return this._sender;
            }
            set {
                this._sender = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sendTime", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public System.DateTimeOffset SendTime {
            get {
                return this._sendTime;
            }
            set {
                this._sendTime = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("attachments", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public System.Collections.Generic.List<Attachment> Attachments {
            get {
                return this._attachments;
            }
            set {
                this._attachments = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("expiredAt", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public System.Nullable<System.DateTimeOffset> ExpiredAt {
            get {
                return this._expiredAt;
            }
            set {
                this._expiredAt = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("code", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public System.Collections.Generic.List<string> Code {
            get {
                return this._code;
            }
            set {
                this._code = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("customFields", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public System.Collections.Generic.List<string> CustomFields {
            get {
                return this._customFields;
            }
            set {
                this._customFields = value;
            }
        }
    }
}
