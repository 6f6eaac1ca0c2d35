// Stand-in for Odin Inspector / Odin Serializer (Sirenix): inspector attributes that do nothing at run
// time, SerializedMonoBehaviour / SerializedScriptableObject as plain MonoBehaviour / ScriptableObject,
// and ValueDropdownItem.
using System;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small = 0, Medium = 22, Large = 31, Gigantic = 62 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class LabelTextAttribute : Attribute { public LabelTextAttribute(string text) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string group = "_DefaultBoxGroup", bool showLabel = true, bool centerLabel = false, float order = 0) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0) { }
        public FoldoutGroupAttribute(string groupName, bool expanded, float order = 0) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class VerticalGroupAttribute : Attribute { public VerticalGroupAttribute(string groupId = "_DefaultVerticalGroup", float order = 0) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ValueDropdownAttribute : Attribute { public ValueDropdownAttribute(string valuesGetter) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class OnValueChangedAttribute : Attribute { public OnValueChangedAttribute(string action, bool includeChildren = false) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool DraggableItems { get; set; } = true;
        public bool Expanded { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { }
        public ButtonAttribute(string name, ButtonSizes buttonSize) { }
    }

    public interface IValueDropdownItem
    {
        string GetText();
        object GetValue();
    }

    public struct ValueDropdownItem : IValueDropdownItem
    {
        public string Text;
        public object Value;
        public ValueDropdownItem(string text, object value) { Text = text; Value = value; }
        public string GetText() => Text;
        public object GetValue() => Value;
        public override string ToString() => Text ?? Value?.ToString() ?? "";
    }

    /// <summary>Odin's serialized MonoBehaviour: here a plain MonoBehaviour.</summary>
    public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour { }

    /// <summary>Odin's serialized ScriptableObject: here a plain ScriptableObject.</summary>
    public abstract class SerializedScriptableObject : UnityEngine.ScriptableObject { }
}

namespace Sirenix.Serialization
{
    /// <summary>
    /// Nothing reads this name here, and the serialized bases are plain Unity classes, so Odin's
    /// serializer never runs and values saved under the old name are not restored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class PreviouslySerializedAsAttribute : Attribute
    {
        public string Name { get; }
        public PreviouslySerializedAsAttribute(string name) { Name = name; }
    }
}

namespace Sirenix.Utilities { internal static class UnusedNamespaceMarker { } }
