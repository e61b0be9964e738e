// Replaces the maker's BGC.Parameters attributes: choice titles, display fields (with their defaults) and field keys.
using System;

namespace BGC.Parameters.UI
{
    /// <summary>
    /// A class-level display attribute for the field named FieldName; its default is given to the
    /// property whose DisplayInputField key is FieldName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public abstract class FieldDisplayAttribute : Attribute
    {
        public string FieldName { get; }
        public object DefaultValue { get; }

        protected FieldDisplayAttribute(string fieldName, object defaultValue)
        {
            FieldName = fieldName;
            DefaultValue = defaultValue;
        }
    }
}

namespace BGC.Parameters
{
    using BGC.Parameters.UI;

    public enum ChoiceRenderingModifier
    {
        Default = 0
    }

    /// <summary>
    /// Names a choice type; SerializationName (the class name when empty) is its "Type" in JSON.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class PropertyChoiceTitleAttribute : Attribute
    {
        public string Title { get; }
        public string SerializationName { get; }

        public PropertyChoiceTitleAttribute(string title, string serializationName = "",
            ChoiceRenderingModifier renderingModifier = ChoiceRenderingModifier.Default)
        {
            Title = title;
            SerializationName = serializationName;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class PropertyChoiceInfoAttribute : Attribute
    {
        public PropertyChoiceInfoAttribute(string info) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyGroupTitleAttribute : Attribute
    {
        public PropertyGroupTitleAttribute(string title, string serializationName = "") { }
    }

    /// <summary>
    /// The property holds one of the listed choice types (or a list of them).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AppendSelectionAttribute : Attribute
    {
        public Type[] Types { get; }
        public AppendSelectionAttribute(params Type[] types) { Types = types; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OverrideDefaultOrderingAttribute : Attribute
    {
        public OverrideDefaultOrderingAttribute(int order) { }
    }

    /// <summary>
    /// An input property; its JSON key and its display attribute are found by Key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayInputFieldAttribute : Attribute
    {
        public string Key { get; }
        public DisplayInputFieldAttribute(string key) { Key = key; }
    }

    /// <summary>
    /// A string property naming a script variable that, when it exists, sets the input field Key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayInputFieldKeyAttribute : Attribute
    {
        public string Key { get; }
        public DisplayInputFieldKeyAttribute(string key) { Key = key; }
    }

    /// <summary>
    /// A string property naming the script variable the output field Key is written to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayOutputFieldKeyAttribute : Attribute
    {
        public string Key { get; }
        public DisplayOutputFieldKeyAttribute(string key) { Key = key; }
    }

    /// <summary>
    /// A result property; it is not serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OutputFieldAttribute : Attribute
    {
        public string Key { get; }
        public OutputFieldAttribute(string key) { Key = key; }
    }

    public class StringFieldDisplayAttribute : FieldDisplayAttribute
    {
        public StringFieldDisplayAttribute(string fieldName, string displayTitle, string def = "")
            : base(fieldName, def)
        {
        }
    }

    public class MultiLineStringFieldDisplayAttribute : StringFieldDisplayAttribute
    {
        public MultiLineStringFieldDisplayAttribute(string fieldName, string displayTitle, string def = "")
            : base(fieldName, displayTitle, def)
        {
        }
    }

    public class BoolDisplayAttribute : FieldDisplayAttribute
    {
        public BoolDisplayAttribute(string fieldName, string displayTitle, bool def = false)
            : base(fieldName, def)
        {
        }
    }

    public class IntFieldDisplayAttribute : FieldDisplayAttribute
    {
        public IntFieldDisplayAttribute(string fieldName, string displayTitle, int def = 0,
            int min = int.MinValue, int max = int.MaxValue, string suffix = "")
            : base(fieldName, def)
        {
        }
    }

    public class DoubleFieldDisplayAttribute : FieldDisplayAttribute
    {
        public DoubleFieldDisplayAttribute(string fieldName, string displayTitle, double def = 0.0,
            double min = double.MinValue, double max = double.MaxValue, string suffix = "")
            : base(fieldName, def)
        {
        }
    }

    /// <summary>
    /// def is an enum value or its integer.
    /// </summary>
    public class EnumDropdownDisplayAttribute : FieldDisplayAttribute
    {
        public EnumDropdownDisplayAttribute(string fieldName, string displayTitle, object def, string valuesProvider)
            : base(fieldName, def)
        {
        }
    }

    public class ValueNamePair
    {
        public ValueNamePair(int value, string name)
        {
        }
    }
}
