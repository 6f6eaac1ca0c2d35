// Stand-in for MiniJSON (Calvin Rien's public-domain JSON helper): Json.Deserialize gives
// Dictionary<string, object> / List<object> / string / long / double / bool / null, Serialize the reverse;
// both over Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { return Convert(JToken.Parse(json)); }
            catch (JsonException) { return null; }
        }

        static object Convert(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in ((JObject)t).Properties()) d[p.Name] = Convert(p.Value);
                    return d;
                case JTokenType.Array:
                    var l = new List<object>();
                    foreach (var c in (JArray)t) l.Add(Convert(c));
                    return l;
                case JTokenType.Integer: return (long)t;
                case JTokenType.Float: return (double)t;
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                // Newtonsoft turns ISO-style date strings into date tokens, so such a string comes
                // back reformatted here, while MiniJSON returns the text unchanged.
                default: return t.ToString();
            }
        }

        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    }
}
