// Stands in for Telerik UI for WPF: the tree view (paths, expand/collapse, item clicks) and the panel bar.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A WPF tree view with a settable SelectedItem, a SelectionChanged event, item click events and
    /// item paths: the texts of the items from the root, joined by PathSeparator.
    /// </summary>
    public class RadTreeView : System.Windows.Controls.TreeView
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectionChanged),
            RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadTreeView));

        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(nameof(ItemClick),
            RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        public static readonly RoutedEvent ItemDoubleClickEvent = EventManager.RegisterRoutedEvent(nameof(ItemDoubleClick),
            RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        public event SelectionChangedEventHandler SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        public event RadRoutedEventHandler ItemClick
        {
            add => AddHandler(ItemClickEvent, value);
            remove => RemoveHandler(ItemClickEvent, value);
        }

        public event RadRoutedEventHandler ItemDoubleClick
        {
            add => AddHandler(ItemDoubleClickEvent, value);
            remove => RemoveHandler(ItemDoubleClickEvent, value);
        }

        public string PathSeparator { get; set; } = "\\";

        /// <summary>
        /// The selection holds one item, as in the WPF tree view, whereas Telerik's tree can hold
        /// several when its SelectionMode is Multiple or Extended.
        /// </summary>
        public new object SelectedItem
        {
            get => base.SelectedItem;
            set
            {
                if (value == null)
                {
                    if (SelectedContainer != null) SelectedContainer.IsSelected = false;
                }
                else if (ContainerFromItemRecursive(value) is RadTreeViewItem container)
                {
                    container.IsSelected = true;
                }
            }
        }

        public RadTreeViewItem SelectedContainer => base.SelectedItem == null ? null : ContainerFromItemRecursive(base.SelectedItem);

        public RadTreeViewItem ContainerFromItemRecursive(object item) => FindContainer(this, item);

        public void ExpandAll()
        {
            foreach (var container in Containers(this)) container.ExpandSubtree();
        }

        public void CollapseAll()
        {
            foreach (var container in Containers(this)) container.CollapseAll();
        }

        /// <summary>Expands every item along the path, the last one included.</summary>
        public void ExpandItemByPath(string path)
        {
            var container = WalkPath(path);
            if (container != null) container.IsExpanded = true;
        }

        /// <summary>The item at the end of the path (its ancestors get expanded to reach it), or null.</summary>
        public object GetItemByPath(string path) => WalkPath(path)?.Item;

        public void BringPathIntoView(string path) => WalkPath(path)?.BringIntoView();

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent,
                e.OldValue == null ? Array.Empty<object>() : new[] { e.OldValue },
                e.NewValue == null ? Array.Empty<object>() : new[] { e.NewValue }));
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;

        internal string TextOf(object item) => item is HeaderedItemsControl headered ? headered.Header?.ToString() : item?.ToString();

        internal static System.Collections.Generic.IEnumerable<RadTreeViewItem> Containers(ItemsControl parent)
            => parent.Items.Cast<object>().Select(i => parent.ItemContainerGenerator.ContainerFromItem(i)).OfType<RadTreeViewItem>();

        private static RadTreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is RadTreeViewItem direct)
                return direct;
            foreach (var container in Containers(parent))
                if (FindContainer(container, item) is RadTreeViewItem found)
                    return found;
            return null;
        }

        private RadTreeViewItem WalkPath(string path)
        {
            ItemsControl parent = this;
            RadTreeViewItem container = null;
            foreach (var part in (path ?? string.Empty).Split(new[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (container != null) container.IsExpanded = true;
                parent.ApplyTemplate();
                parent.UpdateLayout();
                var item = parent.Items.Cast<object>().FirstOrDefault(i => TextOf(i) == part);
                container = item == null ? null : parent.ItemContainerGenerator.ContainerFromItem(item) as RadTreeViewItem;
                if (container == null) return null;
                parent = container;
            }
            return container;
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        private ItemsControl ParentItemsControl => ItemsControlFromItemContainer(this);

        /// <summary>The data item this container shows.</summary>
        public object Item
        {
            get
            {
                var item = ParentItemsControl?.ItemContainerGenerator.ItemFromContainer(this);
                return item == null || item == DependencyProperty.UnsetValue ? DataContext : item;
            }
        }

        public RadTreeViewItem ParentItem => ParentItemsControl as RadTreeViewItem;

        public RadTreeView ParentTreeView => this.ParentOfType<RadTreeView>();

        public string FullPath
        {
            get
            {
                var tree = ParentTreeView;
                string text = tree?.TextOf(Item) ?? Item?.ToString();
                return ParentItem == null ? text : ParentItem.FullPath + (tree?.PathSeparator ?? "\\") + text;
            }
        }

        public void ExpandAll() => ExpandSubtree();

        public void CollapseAll()
        {
            IsExpanded = false;
            foreach (var container in RadTreeView.Containers(this)) container.CollapseAll();
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsOwnHit(e))
                RaiseEvent(new RadRoutedEventArgs(RadTreeView.ItemClickEvent, this));
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (IsOwnHit(e))
                RaiseEvent(new RadRoutedEventArgs(RadTreeView.ItemDoubleClickEvent, this));
        }

        // A click bubbles through every ancestor item: only the innermost one under the mouse reports it.
        private bool IsOwnHit(MouseEventArgs e)
            => e.OriginalSource is DependencyObject source && (source == this || source.ParentOfType<RadTreeViewItem>() == this);
    }

    /// <summary>
    /// With no style of its own, this stub draws as a plain WPF tree view, whereas Telerik's panel
    /// bar shows its top-level items as expandable header bars.
    /// </summary>
    public class RadPanelBar : RadTreeView
    {
        protected override DependencyObject GetContainerForItemOverride() => new RadPanelBarItem();
    }

    public class RadPanelBarItem : RadTreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride() => new RadPanelBarItem();
    }
}
