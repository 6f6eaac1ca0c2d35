/*
 * Converts payment type entries between a JSON type-name string and IPayType classes, using
 * ConfigSchemaHelper.GetPayTypes to pair each UniversalSdkType with its class.
 */
using System;
using Newtonsoft.Json;
using CoreKit.Agent;
using Object = System.Object;

namespace CoreKit.Config
{
    public class PayTypeConverter : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            return typeof(IPayType).IsAssignableFrom(objectType);
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            if (reader == null) return null;
            // Only the string form is read; there is no object form here, so the created instance
            // keeps its property defaults.
            string value = reader.Value as String;
            // A null or empty name gives a null list item rather than an error.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var list = ConfigSchemaHelper.GetPayTypes();
            foreach (var payType in list)
            {
                // A name outside UniversalSdkType makes Enum.Parse throw; a valid name with no
                // list entry reaches the exception below.
                if (payType.type == (UniversalSdkType) Enum.Parse(typeof(UniversalSdkType), value))
                {
                    return Activator.CreateInstance(payType.configType);
                }
            }

            throw new Exception("payType value: " + value + " is not defined in the GameConfig");
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            if (writer == null) return;
            // The built-in native and no-payment classes are written without the schema lookup.
            if (value is NativePaymentType)
            {
                writer.WriteValue(UniversalSdkType.NativePay.ToString());
            }
            else if (value is NoPaymentType)
            {
                writer.WriteValue(UniversalSdkType.NoPay.ToString());
            }
            else
            {
                var list = ConfigSchemaHelper.GetPayTypes();
                foreach (var payType in list)
                {
                    if (payType.configType == value.GetType())
                    {
                        writer.WriteValue(payType.type.ToString());
                    }
                }
            }
        }
    }
}
