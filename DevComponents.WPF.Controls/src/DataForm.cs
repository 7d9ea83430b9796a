namespace DevComponents.WPF.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Shows the properties of Data as a list of <see cref="DataFormField"/>s. Its items are fields,
    /// or field descriptors for which fields are made; each field names the property it shows.
    /// </summary>
    public class DataForm : ItemsControl
    {
        public static readonly DependencyProperty BeginEditTriggerProperty = DependencyProperty.Register("BeginEditTrigger", typeof(DataFormFieldBeginEditTrigger), typeof(DataForm),
            new PropertyMetadata(DataFormFieldBeginEditTrigger.MouseDownFocused | DataFormFieldBeginEditTrigger.TextInput | DataFormFieldBeginEditTrigger.EnterKeyDown));

        public static readonly DependencyProperty EditingEnterKeyActionProperty = DependencyProperty.Register("EditingEnterKeyAction", typeof(DataFormFieldEnterKeyAction), typeof(DataForm),
            new PropertyMetadata(DataFormFieldEnterKeyAction.CommitAndEndEdit));

        /// <summary>
        /// Binds two way by default, so a field can write a changed value-type object back whole.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(DataForm),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {
                ((DataForm)s).HandleDataChanged(e.NewValue);
            }));

        static DataForm()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataForm), new FrameworkPropertyMetadata(typeof(DataForm)));
        }

        public DataForm()
        {
            AreFieldHeadersActive = true;
            CommitChanges = true;
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// The type whose properties the fields show. It follows Data, unless it is set to a type
        /// Data is an instance of, and keeps its value while Data is null.
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>When true, a field highlights wherever the pointer is on it; when false, only over its editor.</summary>
        public bool AreFieldHeadersActive { get; set; }

        /// <summary>When true, a valid edit is written to Data at once; when false, the field keeps it and is marked dirty.</summary>
        public bool CommitChanges { get; set; }

        /// <summary>When true, the mouse neither highlights nor starts editing a field.</summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Returns the properties of dataType, read from dataObject when it is an instance of it
        /// (so an object that describes its own properties is asked).
        /// </summary>
        public static PropertyDescriptorCollection GetPropertyDescriptors(Type dataType, object dataObject)
        {
            return dataType.IsInstanceOfType(dataObject) ? TypeDescriptor.GetProperties(dataObject) : TypeDescriptor.GetProperties(dataType);
        }

        /// <summary>
        /// Returns the fields of the form, and with deep their sub fields (each before its parent).
        /// </summary>
        public IEnumerable<DataFormField> GetFields(bool deep)
        {
            foreach (var item in Items)
            {
                var field = ItemContainerGenerator.ContainerFromItem(item) as DataFormField;
                if (field == null)
                {
                    continue;
                }

                if (deep)
                {
                    foreach (var subField in field.GetSubFields(true))
                    {
                        yield return subField;
                    }
                }

                yield return field;
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataFormField;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataFormField();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var field = (DataFormField)element;
            field.ParentForm = this;

            var descriptor = item as DataFormFieldDescriptor;
            if (descriptor != null)
            {
                DataFormField.PrepareFieldFromDescriptor(field, descriptor);
            }
        }

        /// <summary>
        /// Measures the form and gives its fields one header column width.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);
            DataFormField.EnsureHeaderColumnWidths(GetFields(false).ToList(), null);
            return size;
        }

        private void HandleDataChanged(object data)
        {
            if (data != null && (DataType == null || !DataType.IsInstanceOfType(data)))
            {
                DataType = data.GetType();
            }

            // The fields looked their properties up in the former data; all lookups are dropped
            // before any is made again, as a sub field looks its up through its parent.
            var fields = GetFields(true).ToList();
            foreach (var field in fields)
            {
                field.PropertyDescriptor = null;
            }
            foreach (var field in fields)
            {
                field.EnsureDataDependencies();
            }
        }
    }
}
