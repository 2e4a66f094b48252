using System.Windows;
using System.Windows.Media;

namespace MiriLia.NsModules
{
    /// <summary>Searches of the visual tree.</summary>
    public static class TreeHelper
    {
        /// <summary>Every element of type T under element in the visual tree (depth first).</summary>
        public static IEnumerable<T> FindChildren<T>(DependencyObject element) where T : DependencyObject
        {
            if (element == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T trovato)
                    yield return trovato;
                foreach (var nipote in FindChildren<T>(child))
                    yield return nipote;
            }
        }

        /// <summary>The nearest element of type T above element in the visual tree (null when none).</summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = element == null ? null : VisualTreeHelper.GetParent(element);
            while (parent != null && parent is not T)
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }
}
