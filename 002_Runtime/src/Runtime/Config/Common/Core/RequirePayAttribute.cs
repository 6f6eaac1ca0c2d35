/*
 * Marks a field with the UnityPayAgent values it depends on, copied from the params array into a
 * list.
 */
using System;
using System.Collections.Generic;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequirePayAttribute : Attribute
    {
        public List<UnityPayAgent> agents;

        public RequirePayAttribute(params UnityPayAgent[] agents)
        {
            this.agents = new List<UnityPayAgent>(agents);
        }
    }
}
