/*
 * Marks a field with the UnityAdAgent values it depends on, copied from the params array into a
 * list.
 */
using System;
using System.Collections.Generic;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequireAdAttribute : Attribute
    {
        public List<UnityAdAgent> agents;

        public RequireAdAttribute(params UnityAdAgent[] agents)
        {
            this.agents = new List<UnityAdAgent>(agents);
        }
    }
}
