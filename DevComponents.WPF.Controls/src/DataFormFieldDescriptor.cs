namespace DevComponents.WPF.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Markup;

    /// <summary>
    /// Describes a field of a <see cref="DataForm"/> (or the sub fields of a field): the data
    /// property it shows and, where set, how. Unset (null) values leave the field's own.
    /// </summary>
    [ContentProperty("SubFields")]
    public class DataFormFieldDescriptor
    {
        public DataFormFieldDescriptor()
        {
            SubFields = new ObservableCollection<DataFormFieldDescriptor>();
        }

        public string PropertyName { get; set; }

        /// <summary>The header; null shows the property name.</summary>
        public string DisplayName { get; set; }

        public EditorSettings EditorSettings { get; set; }

        public string StringFormat { get; set; }

        public DataFormFieldBeginEditTrigger? BeginEditTrigger { get; set; }

        public bool? IsReadOnly { get; set; }

        public bool? IsExpanded { get; set; }

        public bool? IsVisible { get; set; }

        public DataTemplate ValueTemplate { get; set; }

        public Style FieldStyle { get; set; }

        /// <summary>Descriptors of the fields shown for the properties of this field's value.</summary>
        public ObservableCollection<DataFormFieldDescriptor> SubFields { get; private set; }

        public bool HasSubFields
        {
            get { return SubFields.Count > 0; }
        }
    }
}
