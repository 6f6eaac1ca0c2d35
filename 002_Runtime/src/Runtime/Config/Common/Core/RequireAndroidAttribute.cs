/*
 * Marks a field with AndroidAgentType values and turns them into a declaration string of agent
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequireAndroidAttribute : Attribute, IGetDeclareCode
    {
        public List<AndroidAgentType> agents;

        public RequireAndroidAttribute(params AndroidAgentType[] agents)
        {
            this.agents = new List<AndroidAgentType>(agents);
        }

        public string GetDeclareCode()
        {
            if (agents != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in agents)
                {
                    // Every name is followed by a comma, the last included: agents A and B give
                    // "A,B,"; no agents give an empty string.
                    sb.Append(item.ToString()).Append(",");
                }

                return sb.ToString();
            }

            return "";
        }
    }
}
