/*
 * Holds an id and a list of PlatformGameItem entries as a plain data holder. It carries no
 * JsonProperty or Preserve attributes, so Newtonsoft.Json binds its members by property name.
 */
using System.Collections.Generic;

namespace BraroNia.MailService.V1 {
    using System = global::System;
    
    
    
    public partial class ClaimedPlatformGameItems {
        
        private string _id;
        
        private System.Collections.Generic.List<PlatformGameItem> _platformGameItems;

        public string Id {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }

        /// <summary>
        /// The getter returns the stored list itself, not a copy, and it stays null until set.
        /// </summary>
        public List<PlatformGameItem> PlatformGameItems
        {
            get {
                return this._platformGameItems;
            }
            set {
                this._platformGameItems = value;
            }
        }
    }
}
