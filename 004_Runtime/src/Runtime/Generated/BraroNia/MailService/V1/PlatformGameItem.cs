/*
 * Describes one item with an id, a count, a list of PlatformGameItemProperty pairs, and extra and
 * minVersion strings, which is the same shape as Attachment. With no JsonProperty attributes,
 * Newtonsoft.Json maps its members by property name.
 */
using System.Collections.Generic;

namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    public partial class PlatformGameItem {
        
        private string _id;
        
        /// <summary>
        /// This is a long, as in Attachment.Count, so counts beyond int range fit, and it is 0
        /// until set.
        /// </summary>
        private long _count;
        
        private System.Collections.Generic.List<PlatformGameItemProperty> _properties;
        
        private string _extra;
        
        private string _minVersion;

        public string Id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }

        public long Count {
            get {
                return this._count;
            }
            set {
                this._count = value;
            }
        }
        
        /// <summary>
        /// The getter returns the stored list instance, so a caller's edits change this item, and
        /// it is null until assigned.
        /// </summary>
        public List<PlatformGameItemProperty> Properties {
            get {
                return this._properties;
            }
            set {
                this._properties = value;
            }
        }

        public string Extra {
            get {
                return this._extra;
            }
            set {
                this._extra = value;
            }
        }
        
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
