// Stands in for Telerik UI for WPF: ParentOfType / GetParents / ChildrenOfType, walking the visual tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Telerik.Windows.Controls
{
    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type T: visual parents first, the logical parent where there is none.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
                if (parent is T found)
                    return found;
            return null;
        }

        /// <summary>The ancestors of the element, nearest first.</summary>
        public static IEnumerable<DependencyObject> GetParents(this DependencyObject element)
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
                yield return parent;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every visual descendant of type T, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var found = new List<T>();
            Collect(element, found);
            return found;
        }

        private static void Collect<T>(DependencyObject element, List<T> found) where T : DependencyObject
        {
            if (element is not (Visual or Visual3D)) return;
            (element as FrameworkElement)?.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                    found.Add(match);
                Collect(child, found);
            }
        }
    }
}
