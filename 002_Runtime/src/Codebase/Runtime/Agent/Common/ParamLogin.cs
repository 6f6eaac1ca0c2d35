/*
 * Login data that an SDK passes back, with a ToString that masks the values for logging.
 */
using System;
using System.Text;
using UnityEngine;

namespace CoreKit.Agent
{
    [Serializable]
    public class ParamLogin
    {
        public string name; // 用户名
        public string token;
        public string uid; // user id，跟sdk/channel有关，暂时只有4399会有
        public string email;
        public string extra;

        /// <summary>
        /// Only token, uid and name are printed. email and extra are left out.
        /// </summary>
        public override String ToString()
        {
            var builder = new StringBuilder("{");
            AppendField("token", token);
            AppendField("uid", uid);
            AppendField("name", name);
            builder.Append("}");
            return builder.ToString();

            // Every character at an even index is replaced with x, so "abcdef" is written as
            // 'xbxdxf'. A null value gives an empty pair of quotes. A comma goes before every
            // field after the first, because the builder already holds "{".
            void AppendField(string name, string value)
            {
                if (builder.Length > 1) builder.Append(",");
                builder.Append($"'{name}':'");
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (i % 2 == 0) builder.Append("x");
                        else builder.Append(value[i]);
                    }
                }

                builder.Append("'");
            }
        }
    }
}
