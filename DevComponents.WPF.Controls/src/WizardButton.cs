/*
 * Provides a Button subtype whose default style is looked up by its own type. The style can
 * present a Description (optionally through DescriptionTemplate) and an Image next to the normal
 * content. The component resource keys name theme brushes for focused, hover and pressed states,
 * so the style or application resources can supply or override those brushes under stable keys.
 * The class itself adds no behavior beyond these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
	public class WizardButton : Button
	{
		#region Static Fields

		public static readonly ComponentResourceKey FocusedBorderBrushKey = new ComponentResourceKey(typeof(WizardButton), "FocusedBorderBrushKey");
		public static readonly ComponentResourceKey HoverBackgroundKey = new ComponentResourceKey(typeof(WizardButton), "HoverBackgroundKey");
		public static readonly ComponentResourceKey HoverBorderBrushKey = new ComponentResourceKey(typeof(WizardButton), "HoverBorderBrushKey");
		public static readonly ComponentResourceKey PressedBackgroundKey = new ComponentResourceKey(typeof(WizardButton), "PressedBackgroundKey");
		public static readonly ComponentResourceKey PressedBorderBrushKey = new ComponentResourceKey(typeof(WizardButton), "PressedBorderBrushKey");

		#endregion
		#region Constructors

		static WizardButton()
		{
			// Makes the theme style keyed by WizardButton its default, instead of the plain Button
			// style.
			System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardButton), new FrameworkPropertyMetadata(typeof(WizardButton)));
		}

		#endregion
		#region Dependency Properties

		/// <summary>
		/// Description is untyped, so text or any element can be used, with DescriptionTemplate
		/// deciding how non-visual data is displayed.
		/// </summary>
		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(object), typeof(WizardButton), new PropertyMetadata(null));

		public static readonly DependencyProperty DescriptionTemplateProperty = DependencyProperty.Register("DescriptionTemplate", typeof(DataTemplate), typeof(WizardButton), new PropertyMetadata(null));

		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(WizardButton), new PropertyMetadata(null));

		/// <summary>
		/// SetCurrentValue keeps an existing binding or style setter on the property when code
		/// assigns a value.
		/// </summary>
		public object Description
		{
			get { return GetValue(DescriptionProperty); }
			set { SetCurrentValue(DescriptionProperty, value); }
		}

		public DataTemplate DescriptionTemplate
		{
			get { return (DataTemplate)GetValue(DescriptionTemplateProperty); }
			set { SetCurrentValue(DescriptionTemplateProperty, value); }
		}

		public ImageSource Image
		{
			get { return (ImageSource)GetValue(ImageProperty); }
			set { SetCurrentValue(ImageProperty, value); }
		}

		#endregion
	}
}
