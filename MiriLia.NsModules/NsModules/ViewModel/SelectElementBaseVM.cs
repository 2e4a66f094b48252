using System.Collections.Specialized;
using MiriLia.NsUtility;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Base of the dialogs that pick elements from a list: the list, the current element, the
    /// elements picked (accepted once at least _minSelectForAccept are picked), and the optional
    /// grouping of the picked elements under a new name.
    /// </summary>
    public abstract class SelectElementBaseVM<T> : ViewModelBase
    {
        private RadObservableCollection<T> _elementi = new RadObservableCollection<T>();
        private T _elementoSelected;
        protected int _minSelectForAccept = 1;

        public RadObservableCollection<T> Elementi { get => _elementi; set { _elementi = value; OnPropertyChanged("Elementi"); } }

        public T ElementoSelected { get => _elementoSelected; set { _elementoSelected = value; OnPropertyChanged("ElementoSelected"); } }

        public RadObservableCollection<T> ElementiSelected { get; } = new RadObservableCollection<T>();

        public virtual bool CanAccept => ElementiSelected.Count >= _minSelectForAccept;

        public abstract string Title { get; }

        public abstract string BindingListLabel { get; }

        public virtual bool ShowRaggruppa { get; protected set; }

        public virtual bool Raggruppa { get; set; }

        public virtual string NomeRaggruppato { get; set; }

        protected void ElementiSelected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ElementiSelected");
            OnPropertyChanged("CanAccept");
        }
    }
}
