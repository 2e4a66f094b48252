/*
 * Backs the dialog that edits an IndexDescription, showing one limit row per class id in the order
 * of the given list. A row reuses the index's own LimitForClass for that class, or is a new one
 * with a null value when the index has none. GetIndex writes the rows back into the index. For
 * classes [A, B] and an index holding limits for B and C, the rows are new A and existing B, and
 * after GetIndex the index holds limits for A and B only.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using System.ComponentModel;
using Telerik.Windows.Data;

#nullable enable
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class EditIndexVM : ViewModelBase
    {
        IsolationMainVM _mainVM;
        bool _isNew;
        RadObservableCollection<LimitForClass> _limits = new();

        /// <summary>
        /// The isNew parameter initialises IsNew.
        /// </summary>
        public EditIndexVM(IsolationMainVM mainVM, IndexDescription index, List<string> classIds, List<string> indexCodes, bool isNew)
        {
            _mainVM = mainVM;
            _isNew = isNew;
            this.Index = index;
            // Existing limit objects are reused directly, so an edit to a row changes the index's
            // limit object before GetIndex is called.
            List<LimitForClass> limits = new();
            foreach (string id in classIds)
            {
                var item = index.Limits.FirstOrDefault(l => l.ClassId == id);
                if (item is null)
                {
                    limits.Add(new LimitForClass(id, null));
                }
                else
                {
                    limits.Add(item);
                }
            }
            this.Limits = new RadObservableCollection<LimitForClass>(limits);
        }

        public string Header => $"{Utility.LoadString("EditIndexViewHeader")} - {this.Index.Code}";

        public bool CanAccept
        {
            get
            {
                return true;
            }
        }

        public bool IsNew
        {
            get => _isNew; 
            set {
                _isNew = value;
                base.OnPropertyChanged("IsNew"); 
            }
        }
        public IndexDescription Index { get; set; }

        /// <summary>
        /// Shown as Name but stored in Index.Code, which the header also shows.
        /// </summary>
        public string Name
        {
            get => this.Index.Code;
            set
            {
                this.Index.Code = value;
                base.OnPropertyChanged("Name");
            }
        }

        public string Description
        {
            get => this.Index.Description;
            set
            {
                this.Index.Description = value;
                base.OnPropertyChanged("Description");
            }
        }
        public RadObservableCollection<LimitForClass> Limits
        {
            get => _limits;
            set
            {
                _limits = value;
                base.OnPropertyChanged("Limits");
            }
        }

        /// <summary>
        /// Replaces Index.Limits with a new collection built from the current rows, then returns
        /// the same index object.
        /// </summary>
        public IndexDescription GetIndex()
        {
            this.Index.Limits = new(Limits);
            return this.Index;
        }

    }
}
