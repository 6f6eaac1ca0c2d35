/*
 * Attaches a label string to a config class or field; the constructor sets it, and it stays
 * settable afterwards.
 */
using System;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ConfigLabelTextAttribute : Attribute
    {
        public ConfigLabelTextAttribute(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }
}
