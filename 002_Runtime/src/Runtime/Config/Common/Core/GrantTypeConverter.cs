/*
 * Converts login type entries between JSON and IGrantType classes. Reading accepts a bare
 * type-name string or an object whose "type" field holds the name, matches it against
 * ConfigSchemaHelper.GetGrantTypes, and creates that entry's configType. Writing emits only the
 * type-name string.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Object = System.Object;

namespace CoreKit.Config
{
    public class GrantTypeConverter : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            return typeof(IGrantType).IsAssignableFrom(objectType);
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            if (reader == null) return null;
            // An object token is loaded whole so its other fields can be applied later; for a
            // string token settings stays null and reader.Value holds the name.
            var settings = reader.TokenType == JsonToken.StartObject ? Newtonsoft.Json.Linq.JObject.Load(reader) : null;
            string value = settings != null ? (string)settings["type"] : reader.Value as String;
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var list = ConfigSchemaHelper.GetGrantTypes();
            foreach (var grantTypeTmp in list)
            {
                // Enum.Parse throws for a name outside UniversalSdkType; it runs once per entry,
                // so an empty list skips it and reaches the exception below.
                if (grantTypeTmp.type == (UniversalSdkType) Enum.Parse(typeof(UniversalSdkType), value))
                {
                    var grantType = Activator.CreateInstance(grantTypeTmp.configType);
                    // Populate copies the object's remaining fields onto the new instance; the
                    // string form leaves its property defaults.
                    if (settings != null) serializer.Populate(settings.CreateReader(), grantType);
                    return grantType;
                }
            }

            throw new Exception("grantType value: " + value + " is not defined in the GameConfig");
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            if (writer == null) return;
            // The two built-in classes are named directly, without consulting the schema list.
            if (value is NativeAuthGrantType)
            {
                writer.WriteValue(UniversalSdkType.NativeAccount.ToString());
                return;
            }
            else if (value is PasswordAuthGrantType)
            {
                writer.WriteValue(UniversalSdkType.PasswordAccount.ToString());
                return;
            }

            var list = ConfigSchemaHelper.GetGrantTypes();
            foreach (var grantTypeTmp in list)
            {
                if (grantTypeTmp.configType == value.GetType())
                {
                    writer.WriteValue(grantTypeTmp.type.ToString());
                }
            }
        }
    }
    
    /// <summary>
    /// 授权登录类型扩展函数
    /// </summary>
    public static class GrantTypesExtension
    {
        /// <summary>
        /// Returns the first PasswordAuthGrantType in the list, or null for a null or empty list or
        /// when none is present.
        /// </summary>
        public static PasswordAuthGrantType GetPasswordAuth(this List<IGrantType> grantTypes)
        {
            if (grantTypes == null || grantTypes.Count == 0) return null;
            foreach (var grantType in grantTypes)
            {
                if (grantType is PasswordAuthGrantType)
                {
                    return grantType as PasswordAuthGrantType;
                }
            }

            return null;
        }

        public static bool IsPasswordAuth(this IGrantType grantType)
        {
            return grantType is PasswordAuthGrantType;
        }
    }
}
