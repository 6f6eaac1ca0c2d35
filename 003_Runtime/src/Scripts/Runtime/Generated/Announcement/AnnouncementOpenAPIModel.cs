#pragma warning disable 1573 // Parameter '...' has no matching param tag in the XML comment for ...
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member '...'
#pragma warning disable 8073 // The result of the expression is always 'false' since a value of type 'T' is never equal to 'null' of type 'T?'
#pragma warning disable 3016 // Arrays as attribute arguments is not CLS-compliant
#pragma warning disable 8603 // Possible null reference return.

namespace BraroNia.Announcement.V1 {

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class AnnouncementOpenAPIModel
    {
        private System.Guid _id;
        private int _announcementKind;
        private System.DateTimeOffset _availableSince;
        private System.Nullable<System.DateTimeOffset> _availableUntil;
        private string _minimumGameVersion;
        private AnnouncementMultiLangKind _announcementMultiLangKind;
        private string _title;
        private string _payload;

        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public System.Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [Newtonsoft.Json.JsonProperty("announcementKind", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public int AnnouncementKind
        {
            get { return _announcementKind; }
            set { _announcementKind = value; }
        }

        [Newtonsoft.Json.JsonProperty("availableSince", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public System.DateTimeOffset AvailableSince
        {
            get { return _availableSince; }
            set { _availableSince = value; }
        }

        [Newtonsoft.Json.JsonProperty("availableUntil", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public System.Nullable<System.DateTimeOffset> AvailableUntil
        {
            get { return _availableUntil; }
            set { _availableUntil = value; }
        }

        [Newtonsoft.Json.JsonProperty("minimumGameVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string MinimumGameVersion
        {
            get { return _minimumGameVersion; }
            set { _minimumGameVersion = value; }
        }

        [Newtonsoft.Json.JsonProperty("announcementMultiLangKind", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public AnnouncementMultiLangKind AnnouncementMultiLangKind
        {
            get { return _announcementMultiLangKind; }
            set { _announcementMultiLangKind = value; }
        }

        [Newtonsoft.Json.JsonProperty("title", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [Newtonsoft.Json.JsonProperty("payload", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.Preserve]
        public string Payload
        {
            get { return _payload; }
            set { _payload = value; }
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 8073
#pragma warning restore 3016
#pragma warning restore 8603
