/*
 * Marks a field with app parameter keys and returns them comma-joined, with no prefix.
 */
using System;
using System.Linq;
using System.Text;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequireAppParamAttribute : Attribute, IGetDeclareCode
    {
        public string[] keys;

        public RequireAppParamAttribute(params string[] keys)
        {
            this.keys = keys;
        }

        public string GetDeclareCode()
        {
            StringBuilder sb = new StringBuilder();
            for (var index = 0; index < keys.Length; index++)
            {
                string item = keys[index];
                // The separator goes only between keys: ("a","b") gives "a,b", one key gives just
                // that key, none gives an empty string.
                if (index != 0) sb.Append(",");
                sb.Append(item);
            }

            return sb.ToString();
        }
    }
}
