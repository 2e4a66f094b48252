/*
 * Edits a StandardIndex: its territorial classes, the indexes it covers, and a grid of limit
 * values with one row per index and class. Classi mirrors Normativa.TerritorialClasses, and each
 * add, edit or remove updates both lists. Changing SelectedIndexes rebuilds Normativa.Indexes with
 * blank limits, and InitLimiti then regenerates the grid from Normativa.Indexes. GetNormativa
 * writes the grid back into the standard, and CanAccept tells the view when the standard can be
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules;
using MiriLia.NsModules.DataEngine;
using MiriLia.NsUtility;
using Telerik.Windows.Data;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Report;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class NormativaBuildingVM : ViewModelBase
    {
        private IsolationMainVM _mainVM;

        /// <summary>
        /// True when no standard was passed in; in that case the fresh StandardIndex created by the
        /// field initializer is edited.
        /// </summary>
        public bool OnAdding { get; private set; }

        string _Header = string.Empty;
        public string Header
        {
            get { return _Header; }
            set { _Header = value; OnPropertyChanged("Header"); }
        }

        StandardIndex _normativa = new StandardIndex();
        public StandardIndex Normativa
        {
            get { return _normativa; }
            set { _normativa = value; OnPropertyChanged("Normativa"); }
        }

        private RadObservableCollection<ClasseTerritoriale> _classi = new RadObservableCollection<ClasseTerritoriale>();
        public RadObservableCollection<ClasseTerritoriale> Classi
        {
            get { return _classi; }
            set { _classi = value; OnPropertyChanged("Classi"); }
        }

        private RadObservableCollection<LimitiForIndexAndClass> _limiti = new RadObservableCollection<LimitiForIndexAndClass>();
        public RadObservableCollection<LimitiForIndexAndClass> Limiti
        {
            get { return _limiti; }
            set { _limiti = value; OnPropertyChanged("Limiti"); }
        }

        /// <summary>
        /// Requires a standard that is not read-only, a non-empty reference, at least one class and
        /// at least one selected index.
        /// </summary>
        public bool CanAccept
        {
            get
            {
                return !Normativa.IsReadOnly &&
                    !string.IsNullOrEmpty(Reference)
                    && Classi.Count > 0 && SelectedIndexes.Count > 0;
            }
        }

        public List<IndexElement> AllIndexes { get; set; } = new List<IndexElement>();
        private RadObservableCollection<IndexElement> _selectedIndexes = new RadObservableCollection<IndexElement>();

        public NormativaBuildingVM(IsolationMainVM mainVM, StandardIndex normativa)
        {
            _mainVM = mainVM;
            OnAdding = normativa == null;
            if (normativa != null)
            {
                _normativa = normativa;
                Classi = new RadObservableCollection<ClasseTerritoriale>(_normativa.TerritorialClasses);
            }

            Classi.CollectionChanged += (s, e) => OnPropertyChanged("CanAccept");
            
            SelectedIndexes.CollectionChanged += (s, e) => OnPropertyChanged("CanAccept");
            InitLimiti();

            Header = ResourceDictionaries.Utility.LoadString("NormativaLabel") + " - " + _normativa.Reference;

            // Only enum values with an entry in INDEX_DESCRIPTION_SIMPLE are offered, and each is
            // labelled with that entry.
            AllIndexes = Enum.GetValues<IndexEnum>()
                .Where(i => IsolationReportPreviewVM.INDEX_DESCRIPTION_SIMPLE.ContainsKey(i))
                .Select(i => new IndexElement(i, IsolationReportPreviewVM.INDEX_DESCRIPTION_SIMPLE[i], ""))
                .ToList();
            // The initial selection is each offered index whose value appears as a Key among the
            // standard's indexes.
            SelectedIndexes = new RadObservableCollection<IndexElement>(AllIndexes.Where(i => _normativa.Indexes.Any(i2 => i2.Key == i.Index)));

            // This handler is attached only after the initial selection is built, so opening an
            // existing standard does not rebuild its indexes and wipe their limits.
            SelectedIndexes.CollectionChanged += SelectedIndexes_CollectionChanged;
        }

        public RadObservableCollection<IndexElement> SelectedIndexes
        {
            get { return _selectedIndexes; }
            set { _selectedIndexes = value; OnPropertyChanged("SelectedIndexes"); }
        }

        public string Reference
        {
            get { return Normativa.Reference; }
            set { Normativa.Reference = value; OnPropertyChanged("Reference"); OnPropertyChanged("CanAccept"); }
        }

        ClasseTerritoriale _classSelected = null;
        public ClasseTerritoriale ClassSelected
        {
            get { return _classSelected; }
            set { _classSelected = value; OnPropertyChanged("ClassSelected"); }
        }

        RelayCommand _addClassCommand;
        RelayCommand _editClassCommand;

        public RelayCommand AddClassCommand
        {
            get
            {
                if (_addClassCommand == null)
                {
                    _addClassCommand = new RelayCommand(AddClassCommand_Execute, AddClassCommand_CanExecute);
                }
                return _addClassCommand;
            }
        }

        /// <summary>
        /// The editor gets the empty class, the ids already in use and true. A null result,
        /// including when no editor is set, adds nothing. Each index without a limit for the new id
        /// gets a blank one, so the grid gains one row per index for the class.
        /// </summary>
        void AddClassCommand_Execute(object obj)
        {
            ClasseTerritoriale newClass = new ClasseTerritoriale();
            newClass = EditClasseFunc?.Invoke(newClass, Classi.Select(c => c.Id).ToList(), true);
            if (newClass != null)
            {
                Classi.Add(newClass);
                Normativa.TerritorialClasses.Add(newClass);
                foreach (var item in Normativa.Indexes)
                {
                    if (item.Limits.Any(l => l.ClassId == newClass.Id) == false)
                    {
                        item.Limits.Add(new LimitForClass(newClass.Id, null));
                    }
                }
                InitLimiti();
            }
        }
        bool AddClassCommand_CanExecute(object obj)
        {
            return true;
        }


        public RelayCommand EditClassCommand
        {
            get
            {
                if (_editClassCommand == null)
                {
                    _editClassCommand = new RelayCommand(EditClassCommand_Execute, EditClassCommand_CanExecute);
                }
                return _editClassCommand;
            }
        }

        /// <summary>
        /// The result replaces the selected class at the same position in both lists, so the two
        /// lists stay aligned.
        /// </summary>
        void EditClassCommand_Execute(object obj)
        {
            if (ClassSelected != null)
            {
                // The editor gets a copy, so that its Cancel leaves the class as it was.
                ClasseTerritoriale newClass = EditClasseFunc?.Invoke(new ClasseTerritoriale { Id = ClassSelected.Id, Name = ClassSelected.Name }, Classi.Select(c => c.Id).ToList(), false);
                if (newClass != null)
                {
                    // The standard's list first: replacing the grid's row may clear ClassSelected.
                    Normativa.TerritorialClasses[Normativa.TerritorialClasses.IndexOf(ClassSelected)] = newClass;
                    Classi[Classi.IndexOf(ClassSelected)] = newClass;
                }
            }
        }
        bool EditClassCommand_CanExecute(object obj)
        {
            return ClassSelected != null;
        }

        

        RelayCommand _RemoveClassCommand;
        public RelayCommand RemoveClassCommand
        {
            get
            {
                if (_RemoveClassCommand == null)
                {
                    _RemoveClassCommand = new RelayCommand(RemoveClassCommand_Execute, RemoveClassCommand_CanExecute);
                }
                return _RemoveClassCommand;
            }
        }

        /// <summary>
        /// Removes the class from both lists, and its limits.
        /// </summary>
        void RemoveClassCommand_Execute(object obj)
        {
            if (ClassSelected != null)
            {
                // The standard's list and limits first: removing the grid's row may clear ClassSelected.
                Normativa.TerritorialClasses.Remove(ClassSelected);
                // Every index drops its limits for this class id. The InitLimiti call below
                // rebuilds the grid from those limits, so the class's rows disappear.
                Normativa.Indexes.ForEach(i => i.Limits.RemoveAll(l => l.ClassId == ClassSelected.Id));
                Classi.Remove(ClassSelected);
                InitLimiti();
            }
        }
        bool RemoveClassCommand_CanExecute(object obj)
        {
            return ClassSelected != null;
        }

        /// <summary>
        /// Each index with a non-empty Limits list gets a new list built from the grid rows with
        /// its code. Each new limit carries the class found in Classi by id, or null if none
        /// matches. Indexes with a null or empty list are left unchanged. For example, an index
        /// with rows for classes A and B ends with exactly those two limits and the row values. The
        /// same Normativa instance is returned.
        /// </summary>
        public StandardIndex GetNormativa()
        {
            foreach (var index in Normativa.Indexes)
            {
                var limits = Limiti.Where(l => l.IndexCode == index.Code);
                if (index.Limits?.Count > 0)
                {
                    index.Limits = limits.Select(i => new LimitForClass() 
                    {
                        Classe = this.Classi.FirstOrDefault(c => c.Id == i.ClassCode), 
                        ClassId = i.ClassCode, 
                        Value = i.Value 
                    }).ToList();
                }
                
            }
            return Normativa;
        }

        /// <summary>
        /// Flattens every index and limit pair into one grid row; the row copies the values, so
        /// edits reach the standard only through GetNormativa. A row keeps the value typed in the
        /// grid for its index and class.
        /// </summary>
        private void InitLimiti()
        {
            // The old rows are kept so that their values can still be looked up after Limiti is
            // replaced. For example, a row for index code X and class C1 holding 55 keeps 55, even
            // after X was rebuilt with a blank limit for C1. A row with no earlier match takes the
            // standard's value.
            var digitati = this.Limiti;
            this.Limiti = new RadObservableCollection<LimitiForIndexAndClass>(
                Normativa.Indexes.SelectMany(i => i.Limits.Select(c => new LimitiForIndexAndClass(i.Code, c, new IndexElement(i.Key, "", ""))
                    { Value = digitati.FirstOrDefault(l => l.IndexCode == i.Code && l.ClassCode == c.ClassId)?.Value ?? c.Value }))
                    .ToList());
        }

        public Func<IndexDescription, List<string>, List<string>, bool, IndexDescription> EditIndexFunc { get; set; }
        /// <summary>
        /// Set by the owner to show the class editor. It receives the class, the ids of all current
        /// classes, and true when adding or false when editing. A null result leaves the lists
        /// unchanged.
        /// </summary>
        public Func<ClasseTerritoriale, List<string>, bool, ClasseTerritoriale> EditClasseFunc { get; set; }

        /// <summary>
        /// Rebuilds Normativa.Indexes from the selection each time it changes: each index with a
        /// limit per class, as adding a class gives, and the grid's rows again, keeping the limits
        /// typed for the indexes that stay selected.
        /// </summary>
        private void SelectedIndexes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Codes come from ToDescription of each enum value, and InitLimiti and GetNormativa
            // match grid rows to indexes by that code. Limits of deselected indexes are dropped.
            Normativa.Indexes = SelectedIndexes.Select(i => new StandardIndexValue()
            {
                Code = i.Index.ToDescription(),
                Type = i.Index.ToNoiseType(),
                Limits = Classi.Select(c => new LimitForClass(c.Id, null)).ToList()
            }).ToList();
            InitLimiti();
            OnPropertyChanged("CanAccept");
        }
    }
    /// <summary>
    /// One grid row holds the index code, the class id and a value copied from a LimitForClass,
    /// plus the IndexElement shown for it. A change to Value stays in the row until GetNormativa
    /// reads it back.
    /// </summary>
    public class LimitiForIndexAndClass
    {
        public string IndexCode { get; set; }
        public LimitiForIndexAndClass(string indexCode, LimitForClass lfc, IndexElement element)
        {
            this.IndexCode = indexCode;
            this.ClassCode = lfc.ClassId;
            this.Value = lfc.Value;
            this.Element = element;
        }

        public string ClassCode { get; set; }

        public double Value { get; set; }

        public IndexElement Element { get; set; }
    }
    
}
