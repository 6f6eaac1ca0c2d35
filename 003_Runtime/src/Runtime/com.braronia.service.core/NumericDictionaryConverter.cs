/*
 * Json.NET converter for string-keyed dictionaries with int or long values. CanConvert accepts any
 * generic type whose first argument is string and second int or long; ReadJson walks the object
 * token by token into one of two nested concrete dictionary classes, and WriteJson emits a flat
 * JSON object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Services.Core
{
    public class NumericDictionaryConverter : JsonConverter
    {
        /// <summary>
        /// Named subclasses give ReadJson concrete types to return; Preserve keeps Unity's code
        /// stripping from removing them.
        /// </summary>
        [Preserve]
        public class IntValueTypeDictionary : Dictionary<string, int>
        {
        }

        [Preserve]
        public class LongValueTypeDictionary : Dictionary<string, long>
        {
        }

        public override bool CanConvert(Type typeToConvert)
        {
            if (!typeToConvert.IsGenericType)
            {
                return false;
            }

            if (typeToConvert.GetGenericArguments()[0] != typeof(string))
            {
                return false;
            }

            return IsNumericType(typeToConvert.GetGenericArguments()[1]);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // IntValueTypeDictionary is not itself generic, so it needs its own check; every other
            // target, including Dictionary<string, long>, takes the long branch.
            if (objectType == typeof(IntValueTypeDictionary)
                || (objectType.IsGenericType && objectType.GetGenericArguments()[1] == typeof(int)))
            {
                var retval = new IntValueTypeDictionary();
                // A non-object token such as null yields an empty dictionary, not null.
                if (reader.TokenType != JsonToken.StartObject)
                {
                    return retval;
                }

                // Steps onto the first property name; each turn reads a key, moves to its value,
                // reads it, then moves on to the next key or EndObject. Example: {"a":1,"a":2}
                // ends with a=2, since the indexer overwrites.
                reader.Read();
                while (reader.TokenType != JsonToken.EndObject)
                {
                    string key = JsonTokenUtils.GetStringValue(reader);
                    reader.Read();
                    int value = JsonTokenUtils.GetInt32Value(reader);
                    retval[key] = value;
                    reader.Read();
                }
                return retval;
            }
            else
            {
                var retval = new LongValueTypeDictionary();
                if (reader.TokenType != JsonToken.StartObject)
                {
                    return retval;
                }

                reader.Read();
                while (reader.TokenType != JsonToken.EndObject)
                {
                    string key = JsonTokenUtils.GetStringValue(reader);
                    reader.Read();
                    long value = JsonTokenUtils.GetInt64Value(reader);
                    retval[key] = value;
                    reader.Read();
                }
                return retval;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            // A Dictionary<string, int> never passes the long test, so at most one loop runs; any
            // other value is written as {}.
            if (value is Dictionary<string, int> intValueTypeDict)
            {
                foreach (var nameValuePair in intValueTypeDict)
                {
                    writer.WritePropertyName(nameValuePair.Key);
                    writer.WriteValue(nameValuePair.Value);
                }
            }
            if (value is Dictionary<string, long> longValueTypeDict)
            {
                foreach (var nameValuePair in longValueTypeDict)
                {
                    writer.WritePropertyName(nameValuePair.Key);
                    writer.WriteValue(nameValuePair.Value);
                }
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Only int and long qualify; short, uint and other numeric types are rejected.
        /// </summary>
        internal static bool IsNumericType(Type type)
        {
            return type == typeof(int)
                   || type == typeof(long);
        }

        /// <summary>
        /// Parses hexadecimal with the invariant culture: "1F" gives 31, "10" gives 16, and int
        /// "FFFFFFFF" gives -1; a sign or 0x prefix fails, and any failure or other target type
        /// returns null.
        /// </summary>
        internal static object TryParseAll(Type typeToConvert, string valueToConvert)
        {
            if (typeToConvert == typeof(int))
            {
                if (int.TryParse(valueToConvert, NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                    out var intValue))
                {
                    return intValue;
                }
            }

            if (typeToConvert == typeof(long))
            {
                if (long.TryParse(valueToConvert, NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                    out var longValue))
                {
                    return longValue;
                }
            }

            return null;
        }
    }
}
