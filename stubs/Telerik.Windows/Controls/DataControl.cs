// Stands in for Telerik UI for WPF: the selecting data control under the grid, and its selection event arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    public class SelectionChangingEventArgs : CancelRoutedEventArgs
    {
        public SelectionChangingEventArgs(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    /// <summary>
    /// A multi-selector whose SelectedItems is an observable collection kept in step with the WPF
    /// selection both ways; a selection made by the user is first offered to SelectionChanging.
    /// </summary>
    public class DataControl : MultiSelector
    {
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem),
            typeof(object), typeof(DataControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private bool _syncingSelection;

        public DataControl()
        {
            // Multiple selection is always on here, and SelectByUser allows it too; Telerik's
            // DataControl has a SelectionMode property, whose default, Single, keeps at most one
            // item selected.
            CanSelectMultipleItems = true;
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += OnOwnSelectedItemsChanged;
        }

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        public new ObservableCollection<object> SelectedItems { get; }

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<SelectionChangingEventArgs> SelectionChanging;

        /// <summary>A click on an item: it alone becomes selected, or with toggle it is added or removed.</summary>
        internal void SelectByUser(object item, bool toggle)
        {
            bool wasSelected = SelectedItems.Contains(item);
            IList added = toggle && wasSelected ? Array.Empty<object>() : new[] { item };
            IList removed = toggle ? (wasSelected ? new[] { item } : Array.Empty<object>())
                                   : SelectedItems.Where(i => !Equals(i, item)).ToList();
            var args = new SelectionChangingEventArgs(added, removed);
            SelectionChanging?.Invoke(this, args);
            if (args.Cancel) return;
            foreach (var old in removed.Cast<object>().ToList())
                SelectedItems.Remove(old);
            foreach (var selected in added)
                if (!SelectedItems.Contains(selected))
                    SelectedItems.Add(selected);
            CurrentItem = item;
        }

        private void OnOwnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncingSelection) return;
            _syncingSelection = true;
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems)
                        if (Items.Contains(item)) base.SelectedItems.Add(item);
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var item in e.OldItems)
                        base.SelectedItems.Remove(item);
                }
                else
                {
                    UnselectAll();
                    foreach (var item in SelectedItems.Where(Items.Contains))
                        base.SelectedItems.Add(item);
                }
            }
            finally
            {
                _syncingSelection = false;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_syncingSelection)
            {
                _syncingSelection = true;
                try
                {
                    foreach (var item in e.RemovedItems)
                        SelectedItems.Remove(item);
                    foreach (var item in e.AddedItems)
                        if (!SelectedItems.Contains(item)) SelectedItems.Add(item);
                }
                finally
                {
                    _syncingSelection = false;
                }
            }
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.AddedItems, e.RemovedItems));
        }
    }
}
