/*
 * Marks a field with keys and joins them with pipes after a fixed comma-ended prefix, the same
 * layout ManifestPlaceholdersAttribute produces.
 */
using System;
using System.Linq;
using System.Text;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequireAppParamResXMLAttribute : Attribute, IGetDeclareCode
    {
        public string[] keys;

        public RequireAppParamResXMLAttribute(params string[] keys)
        {
            this.keys = keys;
        }

        public string GetDeclareCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("io.github.chillyrlib.builder,");
            for (var index = 0; index < keys.Length; index++)
            {
                string item = keys[index];
                // Keys ("a","b") give the prefix then "a|b"; no keys leave just the prefix.
                if (index != 0) sb.Append("|");
                sb.Append(item);
            }

            return sb.ToString();
        }
    }
}
