namespace DevComponents.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// The container of an item in a <see cref="TransitioningSelector"/>; the selector sets
    /// IsSelected, and the default style shows the item only while it is selected.
    /// </summary>
    public class TransitioningSelectorItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(TransitioningSelectorItem));

        static TransitioningSelectorItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitioningSelectorItem), new FrameworkPropertyMetadata(typeof(TransitioningSelectorItem)));
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }
}
