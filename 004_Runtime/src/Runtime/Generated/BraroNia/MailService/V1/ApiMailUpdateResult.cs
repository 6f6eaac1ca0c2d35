namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute]
    public partial class ApiMailUpdateResult {
        
        private ApiMailResponse _mail;
        
        private int _errorCode;
        
        private string _errorMessage;
        
        [Newtonsoft.Json.JsonPropertyAttribute("mail", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public ApiMailResponse Mail {
            get {
                return this._mail;
            }
            set {
                this._mail = value;
            }
        }
        
        [UnityEngine.Scripting.PreserveAttribute]
        [Newtonsoft.Json.JsonPropertyAttribute("errorCode", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ErrorCode {
            get {
                return this._errorCode;
            }
            set {
                this._errorCode = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("errorMessage", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute]
        public string ErrorMessage {
            get {
                return this._errorMessage;
            }
            set {
                this._errorMessage = value;
            }
        }
    }
}
