/*
 * Holds one id and value string pair for PlatformGameItem.Properties, shaped like
 * AttachmentProperties. Both strings are null until set.
 */
namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    public partial class PlatformGameItemProperty {
        
        private string _id;
        
        private string _value;

        public string Id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }
        
        public string Value {
            get {
                return this._value;
            }
            set {
                this._value = value;
            }
        }
    }
}
