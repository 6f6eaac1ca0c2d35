/*
 * Declares an empty marker attribute for classes and fields.
 */
using System;

namespace CoreKit.Config
{
    /// <summary>
    /// Inherited = true also applies the mark to derived classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class EditableConfigAttribute : Attribute
    {
    }
}
