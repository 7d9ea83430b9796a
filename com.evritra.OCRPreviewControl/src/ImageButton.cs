using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace com.evritra.OCRPreviewControl
{
    /// <summary>
    /// All three brushes are dependency properties, so a locally set value takes precedence over a
    /// style setter.
    /// </summary>
    public class ImageButton : Button
    {
        public Brush ActiveBackgroundImage
        {
            // The properties are registered without metadata, so each brush defaults to null until
            // a style, template or binding supplies one.
            get { return (Brush)GetValue(ActiveBackgroundImageProperty); }
            // XAML, styles and bindings call SetValue directly and skip this wrapper, so logic
            // added here would not run for them.
            set { SetValue(ActiveBackgroundImageProperty, value); }
        }

        public Brush DefaultBackgroundImage
        {
            get { return (Brush)GetValue(DefaultBackgroundImageProperty); }
            set { SetValue(DefaultBackgroundImageProperty, value); }
        }

        public Brush DisabledBackgroundImage
        {
            get { return (Brush)GetValue(DisabledBackgroundImageProperty); }
            set { SetValue(DisabledBackgroundImageProperty, value); }
        }

        /// <summary>
        /// Nothing here chooses a brush by state; only the assigned values are stored.
        /// </summary>
        public ImageButton()
        { }

        // Using a DependencyProperty as the backing store for ActiveBackgroundImage. This enables animation, styling, binding etc...
        public static readonly DependencyProperty ActiveBackgroundImageProperty = DependencyProperty.Register("ActiveBackgroundImage", typeof(Brush), typeof(ImageButton));

        // Using a DependencyProperty as the backing store for DefaultBackgroundImage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DefaultBackgroundImageProperty = DependencyProperty.Register("DefaultBackgroundImage", typeof(Brush), typeof(ImageButton));

        // Using a DependencyProperty as the backing store for DisabledBackgroundImage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DisabledBackgroundImageProperty = DependencyProperty.Register("DisabledBackgroundImage", typeof(Brush), typeof(ImageButton));
    }
}
