// Stands in for Telerik UI for WPF: ListBoxSelectedItemsBehavior, which keeps a list box's selected items and a
// collection of the view model in step.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public static class ListBoxSelectedItemsBehavior
    {
        public static readonly DependencyProperty SelectedItemsSourceProperty = DependencyProperty.RegisterAttached("SelectedItemsSource",
            typeof(IList), typeof(ListBoxSelectedItemsBehavior), new PropertyMetadata(null, OnSelectedItemsSourceChanged));

        public static IList GetSelectedItemsSource(DependencyObject element) => (IList)element.GetValue(SelectedItemsSourceProperty);
        public static void SetSelectedItemsSource(DependencyObject element, IList value) => element.SetValue(SelectedItemsSourceProperty, value);

        /// <summary>The list box selects the collection's items (once its items are there) and then writes its selection changes into it.</summary>
        private static void OnSelectedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListBox box) return;
            box.SelectionChanged -= OnSelectionChanged;
            box.Loaded -= OnLoaded;
            if (box.IsLoaded) Select(box);
            else box.Loaded += OnLoaded;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var box = (ListBox)sender;
            box.Loaded -= OnLoaded;
            Select(box);
        }

        private static void Select(ListBox box)
        {
            box.SelectedItems.Clear();
            foreach (var item in GetSelectedItemsSource(box) ?? new object[0])
                if (box.Items.Contains(item)) box.SelectedItems.Add(item);
            box.SelectionChanged += OnSelectionChanged;
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var source = GetSelectedItemsSource((DependencyObject)sender);
            if (source == null) return;
            foreach (var item in e.RemovedItems) source.Remove(item);
            foreach (var item in e.AddedItems)
                if (!source.Contains(item)) source.Add(item);
        }
    }
}
