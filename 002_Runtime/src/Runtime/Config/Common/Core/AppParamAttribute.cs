/*
 * Declares a field-only marker attribute with no data; its presence is the whole signal.
 */
using System;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class AppParamAttribute : Attribute
    {

    }
}
