/*
 * Write-only Json.NET converter that writes long, int, float and double values as JSON strings of
 * their ToString text, and null as null. CanRead and CanConvert are false, so it takes effect only
 * when attached to a member or type directly.
 */
using Newtonsoft.Json;
using System;

namespace BraroNia.Services.Core
{
    public class ValueToStringConverter : JsonConverter
    {
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else if (value is long || value is float || value is int || value is double)
            {
                writer.WriteValue(value.ToString());//数字返回的是字符串，json反序列化导入时要加转换
            }
        }
    }
}
