// Stands in for Telerik UI for WPF: a view over a source collection that follows the source's changes.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Telerik.Windows.Data
{
    public class QueryableCollectionView : IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly IEnumerable _source;

        public QueryableCollectionView(IEnumerable source)
        {
            _source = source;
            if (source is INotifyCollectionChanged observable)
                observable.CollectionChanged += (s, e) => Raise(e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The source collection as a query.</summary>
        public IQueryable QueryableSourceCollection => _source.AsQueryable();

        public int Count => _source.Cast<object>().Count();

        /// <summary>Tells the listeners to read the view again.</summary>
        public void Refresh() => Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        public IEnumerator GetEnumerator() => _source.GetEnumerator();

        private void Raise(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        }
    }
}
