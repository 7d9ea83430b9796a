using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DevComponents.WPF.Controls.Primitives;
using System.Collections;
using DevComponents.WPF.Controls.Foundation;

namespace DevComponents.WPF.Controls {

	/// <summary>Represents an editable field in a <see cref="DataForm"/>.</summary>
	[DesignTimeVisible (true)]
	public class DataFormField : HeaderedItemsControl {

		#region Events

		/// <summary>Identifies the <see cref="ValueChanged"/> routed event.</summary>
		public static readonly RoutedEvent ValueChangedEvent;
		/// <summary>Declares the <see cref="IsExpandedChanged"/> event.</summary>
		/// <returns>The identifier of the <see cref="IsExpandedChanged"/> event.</returns>
		public static readonly RoutedEvent IsExpandedChangedEvent;

		/// <summary>Represents the method that handles the <see cref="ValueChanged"/>
		/// that is raised when the <see cref="DataFormField.Value"/> property changes.</summary>
		public event RoutedPropertyChangedEventHandler<object> ValueChanged {
			add { AddHandler (ValueChangedEvent, value); }
			remove { RemoveHandler (ValueChangedEvent, value); }
		}

		/// <summary>Occurs when the <see cref="DataFormField.IsExpanded"/> property changes.</summary>
		public event RoutedEventHandler IsExpandedChanged {
			add { AddHandler (IsExpandedChangedEvent, value); }
			remove { RemoveHandler (IsExpandedChangedEvent, value); }
		}

		#endregion

		#region Data

		private PropertyDescriptor _PropertyDescriptor;

		#endregion

		#region Static

		#region DependencyProperty Keys

		/// <summary>Resource key for the editor border thickness.</summary>
		public static readonly ComponentResourceKey EditorBorderThicknessKey 
			= new ComponentResourceKey (typeof (DataFormField), "EditorBorderThicknessKey");
		/// <summary>Resource key for the editor background.</summary>
		public static readonly ComponentResourceKey EditorBackgroundKey 
			= new ComponentResourceKey (typeof (DataFormField), "EditorBackgroundKey");
		/// <summary>Resource key for the editor border brush.</summary>
		public static readonly ComponentResourceKey EditorBorderBrushKey 
			= new ComponentResourceKey (typeof (DataFormField), "EditorBorderBrushKey");
		/// <summary>Resource key for the editor background when editing.</summary>
		public static readonly ComponentResourceKey EditorEditingBackgroundKey 
			= new ComponentResourceKey (typeof (DataFormField), "EditorEditingBackgroundKey");
		/// <summary>Resource key for the editor border brush when editing.</summary>
		public static readonly ComponentResourceKey EditorEditingBorderBrushKey
			= new ComponentResourceKey (typeof (DataFormField), "EditorEditingBorderBrushKey");
		/// <summary>Resource key for the editor read-only foreground.</summary>
		public static readonly ComponentResourceKey EditorReadOnlyForegroundKey
			= new ComponentResourceKey (typeof (DataFormField), "EditorReadOnlyForegroundKey");
		/// <summary>Resource key for the editor highlight border brush.</summary>
		public static readonly ComponentResourceKey EditorHighlightBorderBrushKey
			= new ComponentResourceKey (typeof (DataFormField), "EditorHighlightBorderBrushKey");
		/// <summary>Resource key for the editor highlight background.</summary>
		public static readonly ComponentResourceKey EditorHighlightBackgroundKey
			= new ComponentResourceKey (typeof (DataFormField), "EditorHighlightBackgroundKey");
		/// <summary>Resource key for the expand/collapse style.</summary>
		public static readonly ComponentResourceKey ToggleButtonStyleKey
			= new ComponentResourceKey (typeof (DataFormField), "ToggleButtonStyleKey");
		/// <summary>Resource key for expand button mouseover foreground.</summary>
		public static readonly ComponentResourceKey ExpandButtonMouseOverForegroundKey
			= new ComponentResourceKey (typeof (DataFormField), "ExpandButtonMouseOverForegroundKey");
		/// <summary>Resource key for expand button mouseover background.</summary>
		public static readonly ComponentResourceKey ExpandButtonMouseOverBackgroundKey
			= new ComponentResourceKey (typeof (DataFormField), "ExpandButtonMouseOverBackgroundKey");
		/// <summary>Resource key for expand button mouseover border brush.</summary>
		public static readonly ComponentResourceKey ExpandButtonMouseOverBorderBrushKey
			= new ComponentResourceKey (typeof (DataFormField), "ExpandButtonMouseOverBorderBrushKey");
		/// <summary>Resource key for expand button checked foreground.</summary>
		public static readonly ComponentResourceKey ExpandButtonCheckedForegroundKey
			= new ComponentResourceKey (typeof (DataFormField), "ExpandButtonCheckedForegroundKey");
		/// <summary>Resource key for expand button checked background.</summary>
		public static readonly ComponentResourceKey ExpandButtonCheckedBackgroundKey
			= new ComponentResourceKey (typeof (DataFormField), "ExpandButtonCheckedBackgroundKey");
		/// <summary>Resource key for expand button checked border brush.</summary>
		public static readonly ComponentResourceKey ExpandButtonCheckedBorderBrushKey
			= new ComponentResourceKey (typeof (DataFormField), "ExpandButtonCheckedBorderBrushKey");

		#endregion

		#region Dependency Properties

		/// <summary>Identifies the <see cref="BeginEditTrigger"/> property.</summary>
		public static readonly DependencyProperty BeginEditTriggerProperty;

		/// <summary>Identifies the <see cref="EditorSettings"/> property.</summary>
		public static readonly DependencyProperty EditorSettingsProperty;

		/// <summary>Identifies the <see cref="EditingEnterKeyAction"/> property.</summary>
		public static readonly DependencyProperty EditingEnterKeyActionProperty;

		private static readonly DependencyPropertyKey _HasEditorPropertyKey;
		/// <summary>Identifies the <see cref="HasEditor"/> property.</summary>
		public static readonly DependencyProperty HasEditorProperty;

		/// <summary>Identifies the <see cref="HeaderColumnWidth"/> property.</summary>
		public static readonly DependencyProperty HeaderColumnWidthProperty;
		private static readonly DependencyPropertyKey _IsDirtyPropertyKey;
		/// <summary>Identifies the <see cref="IsDirty"/> property.</summary>
		public static readonly DependencyProperty IsDirtyProperty;

		/// <summary>Identifies the <see cref="IsEditing"/> property.</summary>
		public static readonly DependencyProperty IsEditingProperty;

		/// <summary>Identifies the <see cref="IsExpanded"/> property.</summary>
		public static readonly DependencyProperty IsExpandedProperty;

		/// <summary>Identifies the <see cref="IsHighlighted"/> property.</summary>
		public static readonly DependencyProperty IsHighlightedProperty;

		/// <summary>Identifies the <see cref="IsReadOnly"/> property.</summary>
		public static readonly DependencyProperty IsReadOnlyProperty;

		/// <summary>Identifies the <see cref="PropertyName"/> property.</summary>
		public static readonly DependencyProperty PropertyNameProperty;

		/// <summary>Identifies the <see cref="Value"/> property.</summary>
		public static readonly DependencyProperty ValueProperty;

		/// <summary>Identifies the <see cref="ValueStringFormat"/> property.</summary>
		public static readonly DependencyProperty ValueStringFormatProperty;

		/// <summary>Identifies the <see cref="ValueTemplate"/> property.</summary>
		public static readonly DependencyProperty ValueTemplateProperty;

		/// <summary>Identifies the <see cref="HorizontalHeaderAlignment"/> property.</summary>
		public static readonly DependencyProperty HorizontalHeaderAlignmentProperty;
		/// <summary>Identifies the <see cref="VerticalHeaderAlignment"/> property.</summary>
		public static readonly DependencyProperty VerticalHeaderAlignmentProperty;

		static DataFormField() {

			ValueChangedEvent = EventManager.RegisterRoutedEvent ("ValueChanged",
				RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<object>), typeof (DataFormField));

			IsExpandedChangedEvent = EventManager.RegisterRoutedEvent ("IsExpandedChanged",
				RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (DataFormField));

			BeginEditTriggerProperty = DataForm.BeginEditTriggerProperty.AddOwner (
				typeof (DataFormField));

			EditorSettingsProperty = DependencyProperty.Register ("EditorSettings",
				typeof (EditorSettings), typeof (DataFormField),
				new UIPropertyMetadata (null, (s, e) => {
					((DataFormField) s)._HandleEditorSettingsChanged ((EditorSettings) e.NewValue);
				}));

			EditingEnterKeyActionProperty = DataForm.EditingEnterKeyActionProperty.AddOwner (
				typeof (DataFormField));

			_HasEditorPropertyKey = DependencyProperty.RegisterReadOnly ("HasEditor",
				typeof (bool), typeof (DataFormField), new PropertyMetadata (false));
			HasEditorProperty = _HasEditorPropertyKey.DependencyProperty;

			HeaderColumnWidthProperty = DependencyProperty.Register ("HeaderColumnWidth",
				typeof (double), typeof (DataFormField),
				new UIPropertyMetadata (double.NaN, (s, e) => {
					((DataFormField) s)._HandleHeaderColumnWidthChanged ((double) e.NewValue);
				}));

			_IsDirtyPropertyKey = DependencyProperty.RegisterReadOnly ("IsDirty",
				typeof (bool), typeof (DataFormField), new UIPropertyMetadata (false));
			IsDirtyProperty = _IsDirtyPropertyKey.DependencyProperty;

			IsEditingProperty = DependencyProperty.Register ("IsEditing",
				typeof (bool), typeof (DataFormField), new PropertyMetadata (false, (s, e) => {
					((DataFormField) s)._HandleIsEditingChanged ((bool) e.NewValue);
				}));

			IsExpandedProperty = DependencyProperty.Register ("IsExpanded",
				typeof (bool), typeof (DataFormField),
				new UIPropertyMetadata (false, (s, e) => {
					((DataFormField) s)._HandleIsExpandedChanged ((bool) e.NewValue);
				}));

			IsHighlightedProperty = DependencyProperty.Register ("IsHighlighted",
				typeof (bool), typeof (DataFormField), new PropertyMetadata (false));

            IsReadOnlyProperty = DependencyProperty.Register ("IsReadOnly",
				typeof (bool), typeof (DataFormField), new PropertyMetadata (false));

			PropertyNameProperty = DependencyProperty.Register ("PropertyName",
				typeof (System.String), typeof (DataFormField),
				new PropertyMetadata (null, (s, e) => {
					((DataFormField) s)._HandlePropertyNameChanged ();
				}));

			ValueProperty = DependencyProperty.Register ("Value",
				typeof (System.Object), typeof (DataFormField), new PropertyMetadata (null, (s, e) => {
					((DataFormField) s)._HandleValueChanged (
						e.OldValue, e.NewValue);
				}));

			ValueStringFormatProperty = DependencyProperty.Register ("ValueStringFormat",
				typeof (string), typeof (DataFormField), new PropertyMetadata ((PropertyChangedCallback) null));

			ValueTemplateProperty = DependencyProperty.Register ("ValueTemplate",
				typeof (DataTemplate), typeof (DataFormField),
				new PropertyMetadata ((PropertyChangedCallback) null));

			HorizontalHeaderAlignmentProperty = DependencyProperty.Register ("HorizontalHeaderAlignment",
				typeof (HorizontalAlignment), typeof (DataFormField),
				new PropertyMetadata (HorizontalAlignment.Right));

			VerticalHeaderAlignmentProperty = DependencyProperty.Register ("VerticalHeaderAlignment",
				typeof (VerticalAlignment), typeof (DataFormField),
				new PropertyMetadata (VerticalAlignment.Top));

			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata (
				typeof (DataFormField), new FrameworkPropertyMetadata (typeof (DataFormField)));
		}

		#endregion

		/// <summary>
		/// Gives every field in the list the same header width: the widest measured header, never
		/// narrower than the parent's width. Example: parent 80, headers 60 and 95 gives 95 to all.
		/// A NaN parent width counts as 0, and headers that cannot be measured are ignored.
		/// </summary>
		internal static void EnsureHeaderColumnWidths (IList<DataFormField> fields, DataFormField parentField) {

			double width;
			if (parentField != null) {
				width = parentField.HeaderColumnWidth;
				if (double.IsNaN (width))
					width = 0;
			}
			else
				width = 0;

			double desiredWidth;
			foreach (var field in fields) {
				desiredWidth = field.GetHeaderDesiredWidth ();
				if (!double.IsNaN (desiredWidth))
					width = Math.Max (desiredWidth, width);
			}

			// The width is applied only after all fields are measured, so every field in the group
			// ends up with the same value.
			foreach (var field in fields)
				field.HeaderColumnWidth = width;
		}

		#endregion

		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="DataFormField"/> class.</summary>
		public DataFormField () {

			AddHandler (KeyDownEvent, new KeyEventHandler (_HandleKeyDown), true);

			Loaded += (a, b) => { EnsureDataDependencies (); };
		}

		#endregion

		#region Overrides

		/// <summary>When overridden in a derived class, is invoked whenever application code
		/// or internal processes (such as a rebuilding layout pass) call
		/// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.</summary>
		public override void OnApplyTemplate () {

			base.OnApplyTemplate ();

			// Trigger and Enter action follow the form unless set locally or by a style on this
			// field.
			if (BeginEditTriggerProperty.IsUnsetValue (this, true)) {
				BindingExtension.Bind (this, BeginEditTriggerProperty, ParentForm,
					"BeginEditTrigger");
			}
			if (EditingEnterKeyActionProperty.IsUnsetValue (this, true)) {
				BindingExtension.Bind (this, EditingEnterKeyActionProperty, ParentForm,
					"EditingEnterKeyAction");
			}

			// If the template has no part named Editor, the first EditingContentControl below this
			// field is used.
			Editor = GetTemplateChild ("Editor") as EditingContentControl
				?? this.GetFirstDescendent<EditingContentControl> ();

			if (Editor != null) {
				// Keeps IsEditing in step when the editor starts or ends editing by itself.
				Editor.IsEditingChanged += (a, b) => {
					IsEditing = Editor.IsEditing;
				};

			    EnsureEditorProperties ();
			}
		}

		/// <summary>
		/// Measures the field and aligns the header column widths of its sub fields.
		/// </summary>
		/// <returns>
		/// The desired <see cref="T:System.Windows.Size"/> size.
		/// </returns>
		protected override Size MeasureOverride (Size constraint) {

			if (!HasItems)
				return base.MeasureOverride (constraint);

			var size = base.MeasureOverride (constraint);

			// Sub field containers exist only after the base measure, so their header widths are
			// aligned afterwards.
			EnsureHeaderColumnWidths (GetSubFields (false).ToList (), this);

			return size;
		}

		#region ItemContainerGenerator

		/// <summary>Determines if the specified item is (or is eligible to be) its own container.</summary>
		/// <returns>true if the item is (or is eligible to be) its own container; otherwise, false.</returns>
		/// <param name="item">The item to check.</param>
		protected override bool IsItemItsOwnContainerOverride (object item) {
			return item is DataFormField;
		}

		/// <summary>Creates or identifies the element that is used to display the given item.</summary>
		/// <returns>The element that is used to display the given item.</returns>
		protected override DependencyObject GetContainerForItemOverride () {
			return new DataFormField ();
		}

		/// <summary>Prepares the specified element to display the specified item.</summary>
		/// <param name="element">Element used to display the specified item.</param>
		/// <param name="item">Specified item to display.</param>
		protected override void PrepareContainerForItemOverride (DependencyObject element, object item) {

			base.PrepareContainerForItemOverride (element, item);

			var field = element as DataFormField;
			if (field == null)
				return;

			field.ParentForm = ParentForm;
			field.ParentField = this;

			// A sub field's DataContext is the parent field's value, the object whose properties
			// the sub fields show.
			BindingExtension.Bind (field, FrameworkElement.DataContextProperty, this, "Value");

			var fieldDescriptor = item as DataFormFieldDescriptor;
			if (fieldDescriptor != null)
				PrepareFieldFromDescriptor (field, fieldDescriptor);
		}

		#endregion

		#region Focus

		/// <summary>
		/// Called when an object gets logical focus within the element tree.
		/// </summary>
		/// <param name="e">The new focus.</param>
		protected override void OnGotKeyboardFocus (KeyboardFocusChangedEventArgs e) {

			base.OnGotKeyboardFocus (e);

			if (IsEditing)
				return;

			// When expanded, focus that lands inside a sub field belongs to that sub field; only
			// focus whose nearest DataFormField ancestor is this one is handled here.
			if (HasItems && IsExpanded && e.OriginalSource != this) {
				var childContainer = ((UIElement) (e.OriginalSource)).GetVisualParent<DataFormField> ();
				if (childContainer != this)
					return;
			}

			if (HasEditor) {
				if (IsReadOnly)
					return;

				// In KeyboardFocused mode focus alone starts editing; in other modes focus only
				// highlights and waits for the configured trigger.
				if (BeginEditTrigger == DataFormFieldBeginEditTrigger.KeyboardFocused)
					BeginEdit ();
				else
					IsHighlighted = true;

				e.Handled = true;
				return;
			}

			// A field without an editor, such as a parent of sub fields, passes focus to its
			// expand button so it can still be reached by keyboard.
			var expandButton = GetTemplateChild ("ExpandButton") as UIElement;
			if (expandButton != null)
				expandButton.Focus ();
		}

		/// <summary>
		/// Called before an object loses logical focus within the element tree.
		/// </summary>
		/// <param name="e">The new focus.</param>
		protected override void OnLostKeyboardFocus (KeyboardFocusChangedEventArgs e) {

			base.OnLostKeyboardFocus (e);

			// A null new focus means focus left the window; the edit is kept so it resumes when
			// the window is activated again.
			if (e.NewFocus == null)
				return;

			// moving around within the editor?
			if (Editor != null ? Editor.IsKeyboardFocusWithin : IsKeyboardFocusWithin)
				return;

			if (IsEditing)
				EndEdit (true);

			IsHighlighted = false;
		}

		/// <summary>Called before an <see cref="E:System.Windows.UIElement.MouseMove"/> occurs.</summary>
		/// <param name="e">The event data.</param>
		protected override void OnMouseMove (System.Windows.Input.MouseEventArgs e) {

			base.OnMouseMove (e);

			if (ParentForm.IsLocked || IsReadOnly)
				return;

			// Highlighting and marking the event handled happen together; when headers are
			// inactive the field lights up only while the pointer is over the editor.
			IsHighlighted = e.Handled = ParentForm.AreFieldHeadersActive
				|| (Editor != null && Editor.IsMouseOver);
		}

		/// <summary>Called before an <see cref="E:System.Windows.UIElement.MouseLeave"/> occurs.</summary>
		/// <param name="e">The event data.</param>
		protected override void OnMouseLeave (MouseEventArgs e) {

			base.OnMouseLeave (e);

			if (!IsFocused && !IsKeyboardFocusWithin)
				IsHighlighted = false;
		}

		/// <summary>Invoked when an unhandled <see cref="E:System.Windows.UIElement.MouseDown"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.</summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data. The event data reports that one or more
		///                     mouse buttons were pressed.</param>
		protected override void OnPreviewMouseDown (MouseButtonEventArgs e) {

			base.OnPreviewMouseDown (e);

			if (IsEditing || ParentForm.IsLocked)
				return;

			// Same rule as for keyboard focus: a click inside an expanded sub field is left to
			// that sub field.
			if (HasItems && IsExpanded && e.OriginalSource != this) {
				var childContainer = ((UIElement) (e.OriginalSource)).GetVisualParent<DataFormField> ();
				if (childContainer != this)
					return;
			}

			if (IsFocused || IsKeyboardFocusWithin) {
				// KeyboardFocused mode also begins editing on a click, because the field already
				// has focus and would otherwise never start.
				if (
					((BeginEditTrigger & DataFormFieldBeginEditTrigger.MouseDownFocused) == DataFormFieldBeginEditTrigger.MouseDownFocused)
					|| BeginEditTrigger == DataFormFieldBeginEditTrigger.KeyboardFocused
				) {
					BeginEdit ();
				}
			}

			else
				Focus ();
		}

		/// <summary>Called before the KeyboardInputProvider.TextInput event occurs.</summary>
		/// <param name="e">The event data.</param>
		protected override void OnPreviewTextInput (TextCompositionEventArgs e) {

			base.OnPreviewTextInput (e);

			if (IsEditing || IsReadOnly)
				return;

			if ((BeginEditTrigger & DataFormFieldBeginEditTrigger.TextInput)
				!= DataFormFieldBeginEditTrigger.TextInput)
				return;

			// Only letters, digits and punctuation start an edit and seed it with the typed text;
			// whitespace and control characters are ignored.
			if (e.Text.All (c => char.IsLetterOrDigit (c) || char.IsPunctuation (c)))
				BeginEdit (e.Text);
		}

		private bool FocusNext (bool isTab) {

			// Tab uses WPF's logical traversal from the focused element; the arrow keys use the
			// field order below.
			if (isTab) {
				var focusedElement = Keyboard.FocusedElement as UIElement;
				return focusedElement != null
					&& focusedElement.MoveFocus (new TraversalRequest (FocusNavigationDirection.Next));
			}

			var nextField = GetAdjacentField (1);
			if (nextField == null)
				return false;

			// Read-only fields are skipped by recursing in the same direction; the chain ends when
			// GetAdjacentField returns null.
			if (nextField.IsReadOnly)
				return nextField.FocusNext (false);

			nextField.Focus ();
			return true;
		}

		private bool FocusPrevious (bool isTab) {

			if (isTab) {
				var focusedElement = Keyboard.FocusedElement as UIElement;
				return focusedElement != null
					&& focusedElement.MoveFocus (new TraversalRequest (FocusNavigationDirection.Previous));
			}

			var previousField = GetAdjacentField (-1);
			if (previousField == null)
				return false;

			if (previousField.IsReadOnly)
				return previousField.FocusPrevious (false);

			previousField.Focus ();
			return true;
		}

		/// <summary>
		/// Direction is 1 or -1. Going forward from an expanded field enters its first sub field,
		/// unless enterSubFields is false. Going back from a first sub field returns the parent, and
		/// going forward from a last sub field climbs to the parent's next sibling, recursively.
		/// </summary>
		private DataFormField GetAdjacentField (int direction, bool enterSubFields = true) {

			// if the field is expanded (has a first sub field), use that
			if (enterSubFields && direction > 0 && HasItems && IsExpanded)
				return ItemContainerGenerator.ContainerFromIndex (0) as DataFormField;

			// A top-level field has no ParentField, so its siblings are the items of the form.
			var parent = (ItemsControl) ParentField ?? ParentForm;

			// IndexFromContainer returns -1 if this is not a generated container; forward then
			// yields index 0 of the parent.
			var index = parent.ItemContainerGenerator.IndexFromContainer (this);
			var newIndex = index + direction;

			if (newIndex >= 0 && newIndex < parent.Items.Count)
				return parent.ItemContainerGenerator.ContainerFromIndex (newIndex) as DataFormField;

			// moving back from first subfield, focus parent
			if (newIndex == -1 && ParentField != null)
				return ParentField;

			// moving forward from last subfield, move to next field of parent
			if (ParentField != null)
				return ParentField.GetAdjacentField (1, false);

			return null;
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>Gets or sets the editor control.</summary>
		protected EditingContentControl Editor { get; set; }

		/// <summary>Gets the field descriptor that created the field.</summary>
		protected DataFormFieldDescriptor Descriptor { get; private set; }

		/// <summary>Gets if the field has an error.</summary>
		public virtual bool HasError {
            get {
                return Editor != null && Validation.GetHasError (Editor);
            }
        }

		/// <summary>Gets the hierarchy level of the field.</summary>
		public int HierarchyLevel {
			// Top-level fields are level 0, and each parent field adds 1.
			get {
				if (ParentField != null)
					return ParentField.HierarchyLevel + 1;
				else
					return 0;
			}
		}

		/// <summary>Gets the parent field.</summary>
		public DataFormField ParentField { get; private set; }

		/// <summary>Gets the parent form.</summary>
		public DataForm ParentForm { get; internal set; }

		internal string FullPropertyPath {
			get {
				var path = PropertyName;

				// Example: PropertyName "City" under a parent field "Address" gives
				// "Address.City".
				if (ParentField != null)
					path = String.Format ("{0}.{1}", ParentField.FullPropertyPath, path);

				return path;
			}
		}

		/// <summary>Gets the <see cref="Type"/> of the data value.</summary>
		public Type PropertyType {
			get {
				var propertyDescriptor = PropertyDescriptor;
				if (propertyDescriptor == null)
					return null;

				return propertyDescriptor.PropertyType;
			}
		}
		
		/// <summary>Gets the descriptor for the property in the source data object.</summary>
		internal PropertyDescriptor PropertyDescriptor {
			// Looked up on first use and cached; set it to null to force a new lookup.
			get { return _PropertyDescriptor ?? (_PropertyDescriptor = GetPropertyDescriptor ()); }
			set { _PropertyDescriptor = value; }
		}

		#endregion

		#region DependencyProperties

		#region BeginEditTrigger Property

		/// <summary>Gets or sets an event that starts editing the field.</summary>
		public DataFormFieldBeginEditTrigger BeginEditTrigger {
			get { return (DataFormFieldBeginEditTrigger) this.GetValue (BeginEditTriggerProperty); }
			set { this.SetCurrentValue (BeginEditTriggerProperty, value); }
		}

		#endregion

		#region EditorSettings

		/// <summary>Gets or sets the editor settings of the field.</summary>
		public EditorSettings EditorSettings {
			get { return (EditorSettings)GetValue (EditorSettingsProperty); }
			set { this.SetCurrentValue (EditorSettingsProperty, value); }
		}

		#endregion

		#region EditingEnterKeyAction Property

		/// <summary>Gets or sets the action to take when the Enter key is pressed during editing.</summary>
		public DataFormFieldEnterKeyAction EditingEnterKeyAction {
			get { return (DataFormFieldEnterKeyAction) this.GetValue (EditingEnterKeyActionProperty); }
			set { this.SetCurrentValue (EditingEnterKeyActionProperty, value); }
		}
		#endregion

		#region HasEditor

		/// <summary>Gets or sets whether the field has a visible editor.</summary>
		public bool HasEditor {
			get { return (bool)this.GetValue (HasEditorProperty); }
			private set { this.SetValue (_HasEditorPropertyKey, value); }
		}
		#endregion

		#region HeaderColumnWidth

		/// <summary>Gets or sets the width of the left column.</summary>
		[Browsable (true)]
		[Category ("Behavior")]
		[Description ("The width of the left column.")]
		public double HeaderColumnWidth {
			get { return (double) this.GetValue (HeaderColumnWidthProperty); }
			set { this.SetCurrentValue (HeaderColumnWidthProperty, value); }
		}
		#endregion

		#region IsDirty

		/// <summary>Gets or sets whether the data field value has changed.</summary>
		public bool IsDirty {
			get { return (bool)this.GetValue (IsDirtyProperty); }
			set { this.SetValue (_IsDirtyPropertyKey, value); }
		}
		#endregion

		#region IsEditing

		/// <summary>Gets or sets if the field is in edit state.</summary>
		public bool IsEditing {
			get { return (bool)this.GetValue (IsEditingProperty); }
			set { this.SetCurrentValue (IsEditingProperty, value); }
		}
		#endregion

		#region IsExpanded

		/// <summary>Gets or sets a value indicating whether the control is expanded.</summary>
		public bool IsExpanded {
			get { return (bool)this.GetValue (IsExpandedProperty); }
			set { this.SetCurrentValue (IsExpandedProperty, value); }
		}
		#endregion

		#region IsHighlighted

		/// <summary>Gets or sets if the field is visbly highlighted.</summary>
		public bool IsHighlighted {
			get { return (bool)this.GetValue (IsHighlightedProperty); }
			set { this.SetCurrentValue (IsHighlightedProperty, value); }
		}
		#endregion

		#region IsReadOnly

		/// <summary>Gets or sets if the field is read-only.</summary>
		public bool IsReadOnly {
			get { return (bool)this.GetValue (IsReadOnlyProperty); }
			set { this.SetCurrentValue (IsReadOnlyProperty, value); }
		}
		#endregion

		#region PropertyName

		/// <summary>Gets or sets the property name of the data source.</summary>
		public String PropertyName {
			get { return (System.String) this.GetValue (PropertyNameProperty); }
			set { this.SetCurrentValue (PropertyNameProperty, value); }
		}
		#endregion

		#region Value

		/// <summary>Gets or sets the data value.</summary>
		public Object Value {
			get { return this.GetValue (ValueProperty); }
			set { this.SetValue (ValueProperty, value); }
		}
		#endregion

		#region ValueStringFormat

		/// <summary>Gets or sets a formatting string for the data.</summary>
		public string ValueStringFormat {
			get { return (string) this.GetValue (ValueStringFormatProperty); }
			set { this.SetCurrentValue (ValueStringFormatProperty, value); }
		}
		#endregion

		#region ValueTemplate

		/// <summary>Gets or sets a data template for the data.</summary>
		public DataTemplate ValueTemplate {
			get { return (DataTemplate) this.GetValue (ValueTemplateProperty); }
			set { this.SetCurrentValue (ValueTemplateProperty, value); }
		}
		#endregion

		#region HorizontalHeaderAlignment

		/// <summary>Gets or sets the horizontal alignment of the field header.</summary>
		public HorizontalAlignment HorizontalHeaderAlignment {
			get { return (HorizontalAlignment) this.GetValue (HorizontalHeaderAlignmentProperty); }
			set { this.SetCurrentValue (HorizontalHeaderAlignmentProperty, value); }
		}
		#endregion

		#region VerticalHeaderAlignment

		/// <summary>Gets or sets the vertical alignment of the field header.</summary>
		public VerticalAlignment VerticalHeaderAlignment {
			get { return (VerticalAlignment) this.GetValue (VerticalHeaderAlignmentProperty); }
			set { this.SetCurrentValue (VerticalHeaderAlignmentProperty, value); }
		}
		#endregion

		#endregion

		#region Public

		/// <summary>Clears any pending changes made to the editor value.</summary>
		public void ClearPendingChanges () {

			var valueBinding = GetBindingExpression (ValueProperty);
			if (valueBinding != null)
				valueBinding.UpdateTarget ();
		}

		/// <summary>Commits pending changed to the bound corresponding data value.</summary>
		public void CommitPendingChanges () {

			// UpdateSource is needed because the value binding uses the Explicit trigger.
			var bindingExpression = GetBindingExpression (ValueProperty);
			if (bindingExpression != null)
				bindingExpression.UpdateSource ();

			// operate on value types
			Dispatcher.BeginInvoke (new Action (() => {

				// is the data value a value-type?
				var dataType = ParentField != null ? ParentField.PropertyType : ParentForm.DataType;

				if (dataType.IsValueType) {
					var parentBinding = ParentField != null ? ParentField.GetBindingExpression (ValueProperty)
						: ParentForm.GetBindingExpression (DataForm.DataProperty);

					if (parentBinding != null)
						parentBinding.UpdateSource ();
				}

			}), DispatcherPriority.ContextIdle);
		}

		#region Public - Fields

		/// <summary>Gets all subfields, optionally recursively.</summary>
		/// <param name="deep">Whether to retrieved all subfields recursively.</param>
		/// <returns>An enumeration of one or more fields.</returns>
		public IEnumerable<DataFormField> GetSubFields (bool deep) {

			foreach (var item in Items) {

				var field = ItemContainerGenerator.ContainerFromItem (item) as DataFormField;
				if (field == null)
					continue;

				if (deep && field.HasItems) {
					foreach (var subfield in field.GetSubFields (true))
						yield return subfield;
				}

				yield return field;
			}
		}

		#endregion
		#endregion

		#region Virtual

		/// <summary>Called when the <see cref="DataFormField.Value"/> property value has changed.</summary>
		/// <param name="oldValue">The old property value.</param>
		/// <param name="newValue">The new property value.</param>
		protected virtual void OnValueChanged (object oldValue, object newValue) {
			RaiseEvent (new RoutedPropertyChangedEventArgs<object> (oldValue, newValue, ValueChangedEvent));
		}

		/// <summary>Raises the <see cref="DataFormField.IsExpandedChanged"/> event.</summary>
		protected virtual void OnIsExpandedChanged () {
			RaiseEvent (new RoutedEventArgs (IsExpandedChangedEvent, this));
		}

		#endregion

		#region Internal

		private void _HandleKeyDown (object sender, KeyEventArgs e) {

			// This handler is registered with handledEventsToo, so each branch checks e.Handled
			// itself to leave keys the editor already used.
			if (e.Key == Key.Down && !e.Handled)
				e.Handled = FocusNext (false);

			else if (e.Key == Key.Up && !e.Handled)
				e.Handled = FocusPrevious (false);

			else if (e.Key == Key.Tab && !e.Handled)
				e.Handled = Keyboard.Modifiers == ModifierKeys.Shift ? FocusPrevious (true) : FocusNext (true);

			else if (IsEditing) {
				_HandleKeyDownEditing (e);
			}

			else if (e.Key == Key.Return
				&& (BeginEditTrigger & DataFormFieldBeginEditTrigger.EnterKeyDown) == DataFormFieldBeginEditTrigger.EnterKeyDown)
				BeginEdit ();
		}

		private void _HandleKeyDownEditing (KeyEventArgs e) {

			// Only Return and Escape are handled while editing; other keys pass to the editor.
			switch (e.Key) {
				case Key.Return:

					// editor may have handled key down
					if (e.Handled)
						return;

					// The Enter action comes from EditingEnterKeyAction, which is bound to the
					// form's value unless set on the field.
					switch (EditingEnterKeyAction) {

						case DataFormFieldEnterKeyAction.CommitAndMoveNext:
							// Moving focus down commits through OnLostKeyboardFocus, which ends
							// the edit with commit.
							this.MoveFocus (new System.Windows.Input.TraversalRequest (
								System.Windows.Input.FocusNavigationDirection.Down));
							break;

						case DataFormFieldEnterKeyAction.CommitAndEndEdit:
							EndEdit (true);
							break;

						case DataFormFieldEnterKeyAction.CommitEdit:
							if (Editor != null)
								Editor.CommitPendingChanges ();
							break;
					}

					e.Handled = true;
					break;

				case Key.Escape:

					if (Editor == null)
						return;

                    // A key from inside a popup is handled after the popup has processed it, at
                    // ContextIdle, so the popup can close before the edit is cancelled or reset.
                    var popup = ((DependencyObject) e.OriginalSource).GetVisualParent<Popup> ();
					if (popup == null) {
						// In KeyboardFocused mode Escape only discards pending changes, because
						// ending the edit would immediately restart it while the field keeps
						// focus.
						if (BeginEditTrigger == DataFormFieldBeginEditTrigger.KeyboardFocused)
							Editor.ClearPendingChanges ();
						else
							Editor.EndEdit (EditEndingAction.Cancel);
                    }
					else 
                        Dispatcher.BeginInvoke (new Action (() => {

							if (BeginEditTrigger == DataFormFieldBeginEditTrigger.KeyboardFocused) {
								Editor.ClearPendingChanges ();
								// After clearing, focus is put back in the editor, since closing
								// the popup may have moved it.
								if (Editor.IsEditing)
									Editor.SetFocusInternal ();
							}
							else
                                Editor.EndEdit (EditEndingAction.Cancel);
						}), DispatcherPriority.ContextIdle);

					e.Handled = true;
					break;
			}
		}

		#endregion

		#region Private

		private void _HandleEditorSettingsChanged (EditorSettings editorSettings) {

			// Before loading this is skipped; EnsureDataDependencies sets HasEditor once the field
			// loads.
			if (!IsLoaded)
				return;

			if (editorSettings == null)
				HasEditor = false;

			else if (!HasEditor) {
				HasEditor = !HasItems
					|| (editorSettings.IsInCellEditingEnabled || editorSettings.AlwaysShowTextBox);
			}
		}

		private void BeginEdit (string initialText = null) {
			if (!IsReadOnly && HasEditor)
				Editor.BeginEdit (initialText);
		}

		private void EndEdit (bool commit) {
			if (Editor != null && Editor.IsEditing)
				Editor.EndEdit (commit ? EditEndingAction.Commit : EditEndingAction.Cancel);
		}

		private void _HandleIsEditingChanged (bool isEditing) {

			if (Editor == null)
				return;

			// IsEditing may be set from outside or from the editor; each branch checks the editor
			// state first so the editor is not started or ended twice.
			if (isEditing) {
				if (!Editor.IsEditing)
					Editor.BeginEdit (null);

				IsHighlighted = false;
			}

			else {
				if (Editor.IsEditing)
					Editor.EndEdit (EditEndingAction.Cancel);

				// After an edit ends on a focused field it returns to the highlighted state.
				if (IsFocused || IsKeyboardFocusWithin)
					IsHighlighted = true;
			}
		}

		private void _HandleIsExpandedChanged (bool isExpanded) {

			if (isExpanded) {

				// The value must exist before the sub fields bind to it, and an edit of the parent
				// is ended with commit when it expands.
				EnsureSubFieldParentValue ();

				if (IsEditing)
					EndEdit (true);
			}

			OnIsExpandedChanged ();
		}

		private void _HandlePropertyNameChanged () {

			SetupValueBinding ();
			EnsureEditorSettings (); // if not already (such as for custom created fields)
		}

		private void _HandleValueChanged (object oldValue, object newValue) {

			// Value changes that compare equal are ignored, so rebinding to an equal value raises
			// no event and does not mark the field dirty.
			if (Object.Equals (oldValue, newValue))
				return;

			if (IsEditing) {
				// A change made while editing is written to the source at once only if it is valid
				// and the form commits changes; otherwise it is kept and marked dirty.
				if (!HasError && ParentForm.CommitChanges)
					CommitPendingChanges ();
				else
					IsDirty = true;
			}

			// update sub fields editors for multiple indirections (values obtained through reflection)
			if (HierarchyLevel > 1 && ParentField.Editor != null) {
				Dispatcher.BeginInvoke (new Action (ParentField.Editor.InvalidateContentString), DispatcherPriority.ContextIdle);
			}

			var parentType = ParentField != null ? ParentField.PropertyType : ParentForm.DataType;

			// operate on value types (parents need refresh)
			if (parentType.GetInterface ("INotifyPropertyChanged") == null) {
				Dispatcher.BeginInvoke (new Action (() => {

					var siblingFields = ParentField != null ? ParentField.GetSubFields (false)
						: ParentForm.GetFields (false);
					foreach (var field in siblingFields) {
						var binding = field.GetBindingExpression (DataFormField.ValueProperty);
						if (binding != null)
							binding.UpdateTarget ();
					}
				}));
			}

			OnValueChanged (oldValue, newValue);
		}

		private void _HandleHeaderColumnWidthChanged (double newWidth) {

			// for when HeaderColumnWidth changes on sub fields to update them
			if (!HasItems || newWidth == 0 || double.IsNaN (newWidth))
				return;

			// Deferred because this runs from a property change that may occur during layout; sub
			// field headers are measured in a later pass.
			Dispatcher.BeginInvoke (new Action (() => {
				EnsureHeaderColumnWidths (GetSubFields (false).ToList (), this);
			}));
		}

		#region Private - Setup, Preparation

		private void EnsureHeader () {

			// An explicitly set header is never replaced.
			if (!HeaderProperty.IsUnsetValue (this, true))
				return;

			if (Descriptor != null) {
				Header = (Descriptor.DisplayName ?? Descriptor.PropertyName);
			}
		}

		/// <summary>
		/// Settings are chosen in this order: set on the field, from the field descriptor, from an
		/// attribute on the property, from the factory for the property, and finally, only for
		/// fields without sub fields, the settings for object.
		/// </summary>
		private void EnsureEditorSettings () {

			var editorSettings = EditorSettings;

			if (editorSettings == null && Descriptor != null)
				editorSettings = Descriptor.EditorSettings;

			if (editorSettings == null && PropertyDescriptor != null) {
				editorSettings
					= PropertyDescriptor.GetAttribute<EditorSettings> ()
					?? EditorSettingsFactory.GetSettings (PropertyDescriptor);
			}

			if (editorSettings == null && !HasItems)
				editorSettings = EditorSettingsFactory.GetSettings (typeof (System.Object));

			// The property type is written into the chosen settings object itself, so settings
			// shared between fields take the type of the first field that fills it.
			if (editorSettings != null && editorSettings.PropertyType == null && PropertyDescriptor != null)
				editorSettings.PropertyType = PropertyDescriptor.PropertyType;

			EditorSettings = editorSettings;
		}

		private void SetupValueBinding () {

			bool isWritable = !IsReadOnly;

			// Read-only fields skip the descriptor lookup and bind one way. If no descriptor is
			// found yet, no binding is made here; EnsureDataDependencies retries when the field
			// loads.
			if (isWritable) {
				var propertyDescriptor = PropertyDescriptor;
				if (propertyDescriptor == null)
					return;

				isWritable = !propertyDescriptor.IsReadOnly;

				// A non-writable property makes the field read-only only for plain values; parent
				// and list fields stay editable so their contents can change.
				if (IsReadOnlyProperty.IsUnsetValue (this, true) && !isWritable)
					IsReadOnly = !HasItems && !PropertyType.IsList ();
			}

			SetupValueBinding (PropertyName, isWritable);
		}

		/// <summary>
		/// Sub fields bind through the parent's Value and top-level fields through the form's Data,
		/// so a struct parent can be written back as a whole. Updates are explicit, so edits reach
		/// the source only on commit.
		/// </summary>
		private void SetupValueBinding (string propertyName, bool isWritable) {

			// if has parent field, need to go through it
			// value types rely on DataForm as parameter for settings ancestor field values
			var bindingPath = ParentField != null ? "Value." + propertyName : "Data." + propertyName;
			var bindingSource = ParentField != null ? (object) ParentField : ParentForm;

			var binding = new Binding (bindingPath) {
				Source = bindingSource,
				Mode = isWritable ? BindingMode.TwoWay : BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
				NotifyOnValidationError = true,
				ValidatesOnExceptions = true,
				ValidatesOnDataErrors = true,
				NotifyOnSourceUpdated = true
			};

			// replace possible inherited DataContext binding with new value path
			ClearValue (ValueProperty);

			BindingOperations.SetBinding (this, ValueProperty, binding);
		}

		private double GetHeaderDesiredWidth () {

			if (Header == null)
				return double.NaN;

			var headerElement = GetTemplateChild ("Header") as UIElement;
			if (headerElement == null)
				return double.NaN;

			// The header is measured with unlimited space so its natural width is returned, not
			// the width of the current column.
			headerElement.Measure (new Size (double.PositiveInfinity, double.PositiveInfinity));
			return headerElement.DesiredSize.Width;
		}

		private void EnsureEditorProperties () {

			if (Editor == null)
				return;

			Editor.ValidateOnContentChange = true;

			var editorSettings = EditorSettings;

			if (editorSettings != null) {
				if (editorSettings.EditorStyle != null)
					Editor.Style = editorSettings.EditorStyle;

				if (!editorSettings.IsInCellEditingEnabled)
					Editor.IsInCellEditingEnabled = false;
			}

			// Each editor property is set only when neither a local value nor the editor's style
			// gave one, so styles and templates can override these defaults.
			if (Control.VerticalContentAlignmentProperty.IsUnsetValue (Editor,
				BaseValueSource.Default, BaseValueSource.DefaultStyle))
			{
				BindingExtension.Bind (Editor, Control.VerticalContentAlignmentProperty, this,
					"VerticalContentAlignment");
			}

			if (Control.HorizontalContentAlignmentProperty.IsUnsetValue (Editor,
			    BaseValueSource.Default, BaseValueSource.DefaultStyle))
			{
				BindingExtension.Bind (Editor, Control.HorizontalContentAlignmentProperty, this,
					"HorizontalContentAlignment");
			}

			if (Control.BorderThicknessProperty.IsUnsetValue (Editor,
				BaseValueSource.Default, BaseValueSource.DefaultStyle))
			{
				Editor.SetResourceReference (Control.BorderThicknessProperty, EditorBorderThicknessKey);
			}

			if (Control.BorderBrushProperty.IsUnsetValue (Editor,
				BaseValueSource.Default, BaseValueSource.DefaultStyle))
			{
				Editor.SetResourceReference (Control.BorderBrushProperty, EditorBorderBrushKey);
			}

			if (Control.BackgroundProperty.IsUnsetValue (Editor,
				BaseValueSource.Default, BaseValueSource.DefaultStyle))
			{
				Editor.SetResourceReference (Control.BackgroundProperty, EditorBackgroundKey);
			}

			if (EditingContentControl.EditingBackgroundProperty.IsUnsetValue (Editor, true))
				Editor.SetResourceReference (EditingContentControl.EditingBackgroundProperty, EditorEditingBackgroundKey);

			if (EditingContentControl.EditingBorderBrushProperty.IsUnsetValue (Editor, true))
				Editor.SetResourceReference (EditingContentControl.EditingBorderBrushProperty, EditorEditingBorderBrushKey);

			if (ContentControl.ContentTemplateProperty.IsUnsetValue (Editor,
				BaseValueSource.Default, BaseValueSource.DefaultStyle))
			{
				BindingExtension.Bind (Editor, ContentControl.ContentTemplateProperty, this,
					"ValueTemplate");
			}

			if (ContentControl.ContentStringFormatProperty.IsUnsetValue (Editor,
				BaseValueSource.Default, BaseValueSource.DefaultStyle))
			{
				BindingExtension.Bind (Editor, ContentControl.ContentStringFormatProperty, this,
					"ValueStringFormat");
			}

			// display is provided by editing content control
			var valueContentBinding = new Binding ("Value") {
				Mode = BindingMode.TwoWay,
				Source = this,
				ValidatesOnExceptions = true,
				NotifyOnValidationError = true,
				UpdateSourceTrigger = UpdateSourceTrigger.Explicit
			};
			Editor.SetBinding (ContentControl.ContentProperty, valueContentBinding);
		}

		#endregion

		#region Private - Data Accessors

		/// <summary>
		/// Returns null until the property name and the form's data type are known. Sub fields look
		/// up the property on the parent field's type and value.
		/// </summary>
		private PropertyDescriptor GetPropertyDescriptor () {

			var propertyName = this.PropertyName;
			if (propertyName == null || ParentForm == null || ParentForm.DataType == null)
				return null;

			Type dataType;
			object dataObject;

			if (ParentField != null) {
				dataType = ParentField.PropertyType;
				dataObject = ParentField.Value;
			}
			else {
				dataType = ParentForm.DataType;
				dataObject = ParentForm.Data;
			}

            if (dataType != null) {
                return DataForm.GetPropertyDescriptors (dataType, dataObject)[propertyName];
            }

            return null;
        }

		/// <summary>
		/// Expanding a field whose value is null creates a default instance so the sub fields have
		/// something to bind to; this needs a public parameterless constructor or a value type.
		/// </summary>
		private void EnsureSubFieldParentValue () {

			// NOTE value likely the root data object, which should never be null
			if (Value != null)
				return;

			var valueType = PropertyType;
			if (valueType == null)
				return;

			Value = Activator.CreateInstance (valueType);

			// A value created outside an edit is committed or marked dirty as a normal change
			// would be.
			if (!IsEditing) {
				if (ParentForm.CommitChanges)
					CommitPendingChanges ();
				else
					IsDirty = true;
			}
		}

		#endregion

		/// <summary>Called to update necessary values as soon as the DataFormField is loaded.</summary>
		internal void EnsureDataDependencies () {

			if (!IsLoaded)
				return;

			EnsureHeader ();
			EnsureEditorSettings ();

			// value property needs to be set up
			var bindingExpression = GetBindingExpression (ValueProperty);
			if (bindingExpression == null)
				SetupValueBinding ();

			// set whether UI components needed for editing should be created
			var editorSettings = EditorSettings;

			// A plain field always has an editor; a parent of sub fields has one only when its
			// settings ask for in-cell editing or an always-visible text box.
			HasEditor = !HasItems || (editorSettings != null
				&& (editorSettings.IsInCellEditingEnabled || editorSettings.AlwaysShowTextBox));
		}

		internal static void PrepareFieldFromDescriptor (DataFormField field, DataFormFieldDescriptor descriptor) {

			field.Descriptor = descriptor;

			BindingExtension.Bind (field, DataFormField.PropertyNameProperty, descriptor, "PropertyName");

			// A descriptor without settings binds them only if the field has none; a descriptor
			// null would otherwise replace settings set on the field.
			if (descriptor.EditorSettings != null || EditorSettingsProperty.IsUnsetValue (field, true)) {
				BindingExtension.Bind (field, DataFormField.EditorSettingsProperty, descriptor, "EditorSettings",
					BindingMode.TwoWay);
			}

			// A header left from an earlier item is cleared so EnsureHeader can fill it from the
			// descriptor when DisplayName is null.
			field.ClearValue (HeaderedItemsControl.HeaderProperty);
			if (descriptor.DisplayName != null) {
				BindingExtension.Bind (field, HeaderedItemsControl.HeaderProperty, descriptor, "DisplayName",
					BindingMode.TwoWay);
			}

			if (descriptor.StringFormat != null) {
				BindingExtension.Bind (field, DataFormField.ValueStringFormatProperty, descriptor, "StringFormat");
			}

			if (descriptor.BeginEditTrigger != null) {
				BindingExtension.Bind (field, DataFormField.BeginEditTriggerProperty, descriptor, "BeginEditTrigger");
			}

			if (descriptor.IsReadOnly != null) {
				BindingExtension.Bind (field, DataFormField.IsReadOnlyProperty, descriptor, "IsReadOnly");
			}

			if (descriptor.IsExpanded != null) {
				BindingExtension.Bind (field, DataFormField.IsExpandedProperty, descriptor, "IsExpanded",
					BindingMode.TwoWay);
			}

			if (descriptor.IsVisible != null) {
				BindingExtension.Bind (field, FrameworkElement.VisibilityProperty, descriptor, "IsVisible",
					BindingMode.TwoWay, BooleanToVisibilityConverter.Default);
			}

			if (descriptor.ValueTemplate != null)
				field.ValueTemplate = descriptor.ValueTemplate;

			if (descriptor.HasSubFields)
				field.ItemsSource = descriptor.SubFields;

			if (descriptor.FieldStyle != null) {
				BindingExtension.Bind (field, FrameworkElement.StyleProperty, descriptor, "FieldStyle");
			}
		}

        #endregion
    }
}
