/*
 * Attaches an integer order to a config class or field; PayAgentConfig, for example, gives
 * unityAgent order 9.
 */
using System;

namespace CoreKit.Config
{ 
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ConfigPropertyOrderAttribute : Attribute
    {
        public ConfigPropertyOrderAttribute(int order)
        {
            this.order = order;
        }

        public int order { get; set; }
    }
}
