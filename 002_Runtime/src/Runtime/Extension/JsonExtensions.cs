/*
 * Tests whether a string is JSON by parsing it with JToken.Parse; any exception, including one
 * from null or malformed input, makes the result false.
 */
using Newtonsoft.Json.Linq;

namespace CoreKit.Extension
{
    public static class JsonExtensions
    {
        public static bool IsValidJson(this string jsonString)
        {
            var isVail = true;
            JToken jt = null;
            try
            {
                jt = JToken.Parse(jsonString);
            }
            catch
            {
                isVail = false;
            }

            if (jt == null)
            {
                isVail = false;
            }

            return isVail;
        }
    }
}
