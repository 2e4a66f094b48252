// Stands in for Telerik UI for WPF: the observable collection with range adds and suspendable notifications.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// An ObservableCollection whose notifications can be held back: while suspended nothing is raised,
    /// and resuming raises one Reset. AddRange adds all items with a single Reset.
    /// </summary>
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private int _suspendCount;

        public RadObservableCollection() { }

        public RadObservableCollection(IEnumerable<T> collection) : base(collection) { }

        public bool NotificationsSuspended => _suspendCount > 0;

        public void SuspendNotifications() => _suspendCount++;

        public void ResumeNotifications()
        {
            if (_suspendCount == 0 || --_suspendCount > 0) return;
            Reset();
        }

        public void AddRange(IEnumerable<T> items)
        {
            var toAdd = items.ToList();
            SuspendNotifications();
            try
            {
                foreach (var item in toAdd)
                    Add(item);
            }
            finally
            {
                ResumeNotifications();
            }
        }

        /// <summary>Tells the listeners that the whole content changed.</summary>
        public void Reset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!NotificationsSuspended) base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!NotificationsSuspended) base.OnPropertyChanged(e);
        }
    }
}
