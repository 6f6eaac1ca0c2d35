namespace BraroNia.Idcheck.V1 {
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class ChangePurchasedAmountRequest
    {
        long _amount;



    [Newtonsoft.Json.JsonProperty("amount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public long Amount { get { return _amount; } set { _amount = value; } }


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum EventType
    {

        [System.Runtime.Serialization.EnumMember(Value = @"UNKNOWN")]
        UNKNOWN = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"SessionBegin")]
        SessionBegin = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"SessionEnd")]
        SessionEnd = 2,


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class GameTimeReportRequest
    {
        long _seconds;
        string _country;


        [Newtonsoft.Json.JsonProperty("seconds", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public long Seconds { get { return _seconds; } set { _seconds = value; } }

        [Newtonsoft.Json.JsonProperty("country", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public string Country { get { return _country; } set { _country = value; } }


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class GetGameTimeRequest
    {
        string _country;


        [Newtonsoft.Json.JsonProperty("country", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public string Country { get { return _country; } set { _country = value; } }


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class GetGameTimeResponse
    {
        long _seconds;


        [Newtonsoft.Json.JsonProperty("seconds", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public long Seconds { get { return _seconds; } set { _seconds = value; } }


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class GetIdentityResponse
    {
        UserIdentity _user;


        [Newtonsoft.Json.JsonProperty("user", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public UserIdentity User { get { return _user; } set { _user = value; } }


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class GetIdentityVNResponse
    {
        VNUserIdentity _user;


        [Newtonsoft.Json.JsonProperty("user", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public VNUserIdentity User { get { return _user; } set { _user = value; } }


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class GetPurchasedAmountResponse
    {
        float _amount;



    [Newtonsoft.Json.JsonProperty("amount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public float Amount { get { return _amount; } set { _amount = value; } }


    }



    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.Preserve]
    public class LoginHistoryVNRequest
    {
        string _userName;
        string _deviceId;
        string _deviceName;
        string _os;



    [Newtonsoft.Json.JsonProperty("userName", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public string UserName { get { return _userName; } set { _userName = value; } }

        [Newtonsoft.Json.JsonProperty("deviceId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public string DeviceId { get { return _deviceId; } set { _deviceId = value; } }

        [Newtonsoft.Json.JsonProperty("deviceName", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public string DeviceName { get { return _deviceName; } set { _deviceName = value; } }

        [Newtonsoft.Json.JsonProperty("os", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            [UnityEngine.Scripting.Preserve]
        public string Os { get { return _os; } set { _os = value; } }


    }
}
