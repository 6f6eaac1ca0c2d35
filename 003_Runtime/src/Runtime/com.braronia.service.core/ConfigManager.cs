/*
 * Holds a Json.NET converter that renames the grant type string "Questionnaire" to "Survey" both
 * when reading and when writing; every other value passes through unchanged.
 */
using BraroNia.Common;
using Newtonsoft.Json;
using System;
using UnityEngine;
using PlayerPrefs = BraroNia.Common.SafePlayerPrefs;

namespace BraroNia.Services.Core
{
    public class ConfigManager
    {
        public class GrantTypeConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(string);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A null token value stays null: the comparison fails and null is returned as is.
                string value = reader.Value?.ToString();
                string newvalue = value == "Questionnaire" ? "Survey" : value;
                return newvalue;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                string _value = value.ToString();
                string newvalue = _value == "Questionnaire" ? "Survey" : _value;
                writer.WriteValue(newvalue);
            }
        }
    }
}
