namespace DevComponents.WPF.Controls
{
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// A selector that shows only its selected item: the default style stacks the items in one
    /// cell, collapses those not selected and fades the selected one in. While it has items and
    /// none is selected, the first is selected.
    /// </summary>
    public class TransitioningSelector : Selector
    {
        static TransitioningSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitioningSelector), new FrameworkPropertyMetadata(typeof(TransitioningSelector)));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TransitioningSelectorItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TransitioningSelectorItem();
        }

        /// <summary>
        /// A container made after its item was selected shows the item at once.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            element.SetCurrentValue(IsSelectedProperty, item == SelectedItem);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (SelectedIndex < 0 && Items.Count > 0)
            {
                SetCurrentValue(SelectedIndexProperty, 0);
            }
        }
    }
}
