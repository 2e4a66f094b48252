using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiriLia.NsModules.BaseStrutture;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// The projects open in NsIsolation and what is chosen in their building tree: selecting an
    /// element opens its pane, measurements are assigned to it, single measurements are included
    /// in or left out of the analyses.
    /// </summary>
    public class ProjectVM : ViewModelBase
    {
        private readonly IsolationMainVM _mainVM;
        private ObservableCollection<NsProject> _projects = new ObservableCollection<NsProject>();
        private object _selectedElement;

        public ProjectVM(IsolationMainVM mainVM)
        {
            _mainVM = mainVM;
            Report = new IsolationReportVM(mainVM);
            ActivateMisuraCommand = new RelayCommand(p => AttivaMisura(p as OctaveMeasureDoc, true), p => p is OctaveMeasureDoc);
            DeActivateMisuraCommand = new RelayCommand(p => AttivaMisura(p as OctaveMeasureDoc, false), p => p is OctaveMeasureDoc);
            ExpandOrCollapseCommand = new RelayCommand(p => ExpandOrCollapseAll?.Invoke(p as string), p => p is string);
        }

        public ObservableCollection<NsProject> Projects { get => _projects; set { _projects = value; OnPropertyChanged(nameof(Projects)); OnPropertyChanged(nameof(CurrentProject)); } }

        /// <summary>The open project (NsIsolation works on one at a time).</summary>
        public IsolationProject CurrentProject => Projects.FirstOrDefault() as IsolationProject;

        /// <summary>The report tree of the open project.</summary>
        public IsolationReportVM Report { get; }

        /// <summary>The element selected in the building tree.</summary>
        public object SelectedElement { get => _selectedElement; private set { _selectedElement = value; OnPropertyChanged(nameof(SelectedElement)); } }

        /// <summary>The element last clicked in the building tree.</summary>
        public object ClickedElement { get; set; }

        /// <summary>Raised when the selected building element changes.</summary>
        public event Action<IBuildingElement> SelectionChanged;

        /// <summary>Set by the building tree: expands ("E", "EA" to units, "ER" to rooms) or collapses ("C") it.</summary>
        public Action<string> ExpandOrCollapseAll { get; set; }

        /// <summary>Set by the building tree: shows the properties of a measurement.</summary>
        public Action<OctaveMeasureDoc> MisuraSettings { get; set; }

        public RelayCommand ExpandOrCollapseCommand { get; }
        public RelayCommand ActivateMisuraCommand { get; }
        public RelayCommand DeActivateMisuraCommand { get; }

        /// <summary>Selects element; with open, its pane opens too.</summary>
        public void SetSelectedElement(object element, bool open)
        {
            SelectedElement = element;
            SelectionChanged?.Invoke(element as IBuildingElement);
            // A unit is shown in the tree by its ApartmentTree. The building wizard shows its building
            // in these projects too: its elements open no pane.
            if (open && CurrentProject == _mainVM.CurrentProject)
                _mainVM.ApriElemento(element is ApartmentTree unit ? unit.Internal : element);
        }

        /// <summary>Gives the selected element the measurements and opens its partition (or equipment).</summary>
        public void SetMeasurements(IEnumerable<NsMisuraViewWithType> measurements)
        {
            if (CurrentProject is IsolationProject project && SelectedElement is IBuildingElement element)
            {
                project.SetMeasurements(measurements, element);
                AggiornaAlbero();
                // A partition already open reads its measurements again; an equipment opens its own pane.
                var aperta = element.GetPartition() is { } bp && _mainVM.Partitions.TryGetValue(bp.Id, out var analisi) ? analisi : null;
                _mainVM.ApriElemento(element);
                if (aperta != null)
                    aperta.PosizioneSorgente = aperta.PosizioneSorgente;
            }
        }

        /// <summary>Gives the measurements of the tree the include flags of the table rows and refreshes the tree.</summary>
        public void AllineaBuildingTree(IEnumerable<DinamicaSpectreValue> details, int livello)
        {
            foreach (var detail in details ?? Enumerable.Empty<DinamicaSpectreValue>())
                if (detail.Value?.MeasureDoc != null)
                    detail.Value.MeasureDoc.Active = detail.Value.Active;
            AggiornaAlbero();
            ExpandOrCollapseAll?.Invoke(livello >= 3 ? "ER" : "EA");
        }

        /// <summary>
        /// Adds the spectrum of vm as a new document of the project, gives it to the position (or
        /// equipment slot) chosen, saves the project and shows the measurement in the lists.
        /// </summary>
        public void AddMeasurement(AddToProjectMeasurementsVM vm)
        {
            if (CurrentProject is not IsolationProject project || vm.SelectedElement == null)
                return;
            var omd = vm.GetOctaveMeasureDoc();
            var doc = new NsDocument(new Document { Name = vm.Name, RecordTime = vm.Start }, project) { Id = Guid.NewGuid().ToString() };
            var misura = new Misura(omd) { MainTimeHistory = vm.GetTimeHistory() };
            doc.NuoveMisure.Add(misura);
            if (omd.Third)
                doc.CategoryMisure.ThirdOctaveMeasures.Add(misura);
            else
                doc.CategoryMisure.OctaveMeasures.Add(misura);
            if (vm.SelectedElement is MisurePosizione mp)
            {
                doc.MeasureType = mp.MeasureType;
                mp.AddOctave(omd);
            }
            else if (vm.SelectedElement is MisureImpianto mi)
                mi.AddMeasure(omd);
            project.AddDocuments(new List<NsDocument> { doc });
            ProjectManager.SaveProject(project.GetDbProject());
            _mainVM.ProcessingTab.SetMeasurements(project.NsDocs);
            AggiornaAlbero();
        }

        /// <summary>The building tree reads the projects again, with the measurements of their positions.</summary>
        private void AggiornaAlbero() => _mainVM.BuildingTree.OnPropertyChanged(nameof(BuildingTreeVM.TreeProjects));

        private void AttivaMisura(OctaveMeasureDoc omd, bool attiva)
        {
            omd.Active = attiva;
            if (CurrentProject != null)
                CurrentProject.Status = ModifyStatus.Modified;
            if (_mainVM.PartitionAttiva is AnalisiVM analisi)
                analisi.PosizioneSorgente = analisi.PosizioneSorgente;
        }
    }
}
