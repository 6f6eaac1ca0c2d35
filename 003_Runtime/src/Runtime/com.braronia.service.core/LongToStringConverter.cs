/*
 * Write-only Json.NET converter that writes Int64 values as JSON strings, logging each to the
 * Unity console, and null as null. CanRead and CanConvert are false, so it acts only when attached
 * to a member or type directly.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace BraroNia.Services.Core
{
    public class LongToStringConverter : JsonConverter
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
            else if (value is Int64)
            {
                writer.WriteValue(value.ToString());

                Debug.Log(((Int64)value));
            }
        }
    }
}
