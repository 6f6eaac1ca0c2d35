/*
 * Marks a field with the UnityAccountAgent values it depends on; the params array is copied into a
 * new list.
 */
using System;
using System.Collections.Generic;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequireAccountAttribute : Attribute
    {
        public List<UnityAccountAgent> agents;

        public RequireAccountAttribute(params UnityAccountAgent[] agents)
        {
            this.agents = new List<UnityAccountAgent>(agents);
        }
    }
}
