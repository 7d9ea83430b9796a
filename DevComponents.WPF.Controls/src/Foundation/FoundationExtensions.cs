namespace DevComponents.WPF.Controls.Foundation
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Element tree and type helpers used by the data form.
    /// </summary>
    public static class FoundationExtensions
    {
        /// <summary>
        /// Returns the nearest ancestor of element (element itself excluded) that is a T, or null.
        /// Where the visual tree ends, as at the root of a popup, the walk goes on through the
        /// logical parent.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return (T)parent;
        }

        /// <summary>
        /// Returns the first visual descendant of element that is a T, searching level by level so
        /// the shallowest one is found first, or null.
        /// </summary>
        public static T GetFirstDescendent<T>(this DependencyObject element) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                for (int i = 0, count = VisualTreeHelper.GetChildrenCount(current); i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T)
                    {
                        return (T)child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// True for list types (arrays and collections that implement IList).
        /// </summary>
        public static bool IsList(this System.Type type)
        {
            return typeof(IList).IsAssignableFrom(type);
        }

        /// <summary>
        /// Returns the property's attribute of type T, or null when it has none.
        /// </summary>
        public static T GetAttribute<T>(this PropertyDescriptor property) where T : System.Attribute
        {
            return property.Attributes.OfType<T>().FirstOrDefault();
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            var parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
