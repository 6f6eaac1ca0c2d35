namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute]
    public partial class Attachment {
        
        private string _id;
        
        private long _count;
        
        private System.Collections.Generic.List<AttachmentProperties> _properties;
        
        private string _extra;
        
        private string _minVersion;
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("count", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Count {
            get {
                return this._count;
            }
            set {
                this._count = value;
            }
        }
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("properties", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.List<AttachmentProperties> Properties {
            get {
                return this._properties;
            }
            set {
                this._properties = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("extra", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public string Extra {
            get {
                return this._extra;
            }
            set {
                this._extra = value;
            }
        }
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("minVersion", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MinVersion {
            get {
                return this._minVersion;
            }
            set {
                this._minVersion = value;
            }
        }
    }
}
