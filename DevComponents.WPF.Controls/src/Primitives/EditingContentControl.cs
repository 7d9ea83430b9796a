namespace DevComponents.WPF.Controls.Primitives
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Shows a value (its Content) and edits it as text. While editing, the text box of the
    /// template (part PART_TextBox) edits Text; a commit writes Text into Content and updates the
    /// source of the content binding (a data form field binds it to its Value).
    /// </summary>
    public class EditingContentControl : ContentControl
    {
        public static readonly DependencyProperty EditingBackgroundProperty = DependencyProperty.Register("EditingBackground", typeof(Brush), typeof(EditingContentControl), new PropertyMetadata(null));

        public static readonly DependencyProperty EditingBorderBrushProperty = DependencyProperty.Register("EditingBorderBrush", typeof(Brush), typeof(EditingContentControl), new PropertyMetadata(null));

        private static readonly DependencyPropertyKey _IsEditingPropertyKey = DependencyProperty.RegisterReadOnly("IsEditing", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(false, (s, e) =>
        {
            var handler = ((EditingContentControl)s).IsEditingChanged;
            if (handler != null)
            {
                handler(s, EventArgs.Empty);
            }
        }));

        public static readonly DependencyProperty IsEditingProperty = _IsEditingPropertyKey.DependencyProperty;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditingContentControl), new PropertyMetadata(null, (s, e) =>
        {
            var editor = (EditingContentControl)s;
            if (editor.IsEditing && editor.ValidateOnContentChange)
            {
                editor.PushText();
            }
        }));

        private static readonly DependencyPropertyKey _ContentStringPropertyKey = DependencyProperty.RegisterReadOnly("ContentString", typeof(string), typeof(EditingContentControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ContentStringProperty = _ContentStringPropertyKey.DependencyProperty;

        private TextBox _TextBox;
        private object _EditStartContent;

        static EditingContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditingContentControl), new FrameworkPropertyMetadata(typeof(EditingContentControl)));
        }

        public EditingContentControl()
        {
            IsInCellEditingEnabled = true;
        }

        public event EventHandler IsEditingChanged;

        public Brush EditingBackground
        {
            get { return (Brush)GetValue(EditingBackgroundProperty); }
            set { SetValue(EditingBackgroundProperty, value); }
        }

        public Brush EditingBorderBrush
        {
            get { return (Brush)GetValue(EditingBorderBrushProperty); }
            set { SetValue(EditingBorderBrushProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            private set { SetValue(_IsEditingPropertyKey, value); }
        }

        /// <summary>The text being edited.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>Content as shown: formatted with ContentStringFormat when one is set.</summary>
        public string ContentString
        {
            get { return (string)GetValue(ContentStringProperty); }
            private set { SetValue(_ContentStringPropertyKey, value); }
        }

        /// <summary>When false, BeginEdit does nothing and the value is only shown.</summary>
        public bool IsInCellEditingEnabled { get; set; }

        /// <summary>
        /// When true, each change of Text while editing is written to Content and its source at
        /// once; when false, only a commit writes it.
        /// </summary>
        public bool ValidateOnContentChange { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _TextBox = GetTemplateChild("PART_TextBox") as TextBox;
        }

        /// <summary>
        /// Starts editing with initialText, or with the value's text when it is null, and puts
        /// focus in the text box.
        /// </summary>
        public void BeginEdit(string initialText)
        {
            if (IsEditing || !IsInCellEditingEnabled)
            {
                return;
            }

            _EditStartContent = Content;
            IsEditing = true;
            Text = initialText ?? GetContentText();
            Dispatcher.BeginInvoke(new Action(SetFocusInternal), DispatcherPriority.Input);
        }

        /// <summary>
        /// Commits or cancels the edit and stops editing; focus that was in the text box stays on
        /// this control.
        /// </summary>
        public void EndEdit(EditEndingAction action)
        {
            if (!IsEditing)
            {
                return;
            }

            if (action == EditEndingAction.Commit)
            {
                CommitPendingChanges();
            }
            else
            {
                ClearPendingChanges();
            }

            var hadFocus = IsKeyboardFocusWithin;
            IsEditing = false;
            if (hadFocus)
            {
                Focus();
            }
        }

        /// <summary>
        /// Writes the edited text to the value; a later cancel returns to it.
        /// </summary>
        public void CommitPendingChanges()
        {
            if (!IsEditing)
            {
                return;
            }

            PushText();
            _EditStartContent = Content;
        }

        /// <summary>
        /// Throws the edit away: a value already written since the edit began (or was last
        /// committed) is written back, and Text shows the value again.
        /// </summary>
        public void ClearPendingChanges()
        {
            if (IsEditing && !Equals(Content, _EditStartContent))
            {
                SetCurrentValue(ContentProperty, _EditStartContent);
                UpdateContentSource();
            }
            Text = GetContentText();
        }

        /// <summary>
        /// Formats the shown text again, for a value whose text changed while it stayed the same
        /// object.
        /// </summary>
        public void InvalidateContentString()
        {
            var format = ContentStringFormat;
            ContentString = string.IsNullOrEmpty(format)
                ? GetContentText()
                : string.Format(Language.GetSpecificCulture(), format.Contains("{") ? format : "{0:" + format + "}", Content);
        }

        /// <summary>
        /// Focuses the text box (caret at the end) while editing, else this control.
        /// </summary>
        public void SetFocusInternal()
        {
            if (IsEditing && _TextBox != null)
            {
                _TextBox.Focus();
                _TextBox.CaretIndex = _TextBox.Text.Length;
            }
            else
            {
                Focus();
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            InvalidateContentString();
        }

        protected override void OnContentStringFormatChanged(string oldContentStringFormat, string newContentStringFormat)
        {
            base.OnContentStringFormatChanged(oldContentStringFormat, newContentStringFormat);
            InvalidateContentString();
        }

        private string GetContentText()
        {
            return Convert.ToString(Content, Language.GetSpecificCulture());
        }

        /// <summary>
        /// Writes Text to Content and the content binding's source when it differs from the
        /// value's text; a field's binding to its data converts the text to the data's type.
        /// </summary>
        private void PushText()
        {
            if (Text == GetContentText())
            {
                return;
            }

            SetCurrentValue(ContentProperty, Text);
            UpdateContentSource();
        }

        private void UpdateContentSource()
        {
            var binding = GetBindingExpression(ContentProperty);
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }
    }
}
