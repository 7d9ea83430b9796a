namespace DevComponents.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// How a data form field edits its value. Set on a field or a field descriptor, or put on the
    /// data's property as an attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EditorSettings : Attribute
    {
        public EditorSettings()
        {
            IsInCellEditingEnabled = true;
        }

        /// <summary>When true, a field with sub fields also shows its value's editor.</summary>
        public bool AlwaysShowTextBox { get; set; }

        /// <summary>A style for the field's editor, or null for its default style.</summary>
        public Style EditorStyle { get; set; }

        /// <summary>When false, the value is only shown and cannot be typed in place.</summary>
        public bool IsInCellEditingEnabled { get; set; }

        /// <summary>The type of the edited value.</summary>
        public Type PropertyType { get; set; }
    }

    /// <summary>
    /// Makes the editor settings for a data property.
    /// </summary>
    public static class EditorSettingsFactory
    {
        /// <summary>
        /// Settings for a property whose values can be typed as text (its converter reads
        /// strings), or null for any other property.
        /// </summary>
        public static EditorSettings GetSettings(PropertyDescriptor property)
        {
            var converter = property.Converter;
            return converter != null && converter.CanConvertFrom(typeof(string)) ? GetSettings(property.PropertyType) : null;
        }

        /// <summary>
        /// New settings for values of type: typed in place, except plain objects, which have no
        /// text form and are only shown.
        /// </summary>
        public static EditorSettings GetSettings(Type type)
        {
            return new EditorSettings { IsInCellEditingEnabled = type != typeof(object) };
        }
    }
}
