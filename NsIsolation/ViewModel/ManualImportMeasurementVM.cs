/*
 * Backs a dialog that imports a spectral measurement from a CSV or TXT file and attaches it to a
 * chosen measurement position. Setting ImportPath, StartTimestamp or Period reparses the file
 * through SetValuesAndBand into a time history, its band list and table rows for display. Changing
 * the weighting or averaging settings, or the bands, recomputes Label. OkCommand builds an
 * OctaveMeasureDoc from the current settings, wraps it in a new document added to the current
 * project, registers it on the position and saves the project. The last used import path is read
 * from and written back to Configurator.
 */
using MiriLia.NsModules.BaseStrutture;
using MiriLia.NsModules.Configurazione;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Telerik.Windows.Data;
using Application = System.Windows.Application;
using TreeView = System.Windows.Controls.TreeView;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class ManualImportMeasurementVM : ViewModelBase
    {
        /// <summary>
        /// Last import file remembered by Configurator; it seeds ImportPath and the starting folder
        /// of the browse dialog.
        /// </summary>
        UsedFileName? _lastUsed;
        private IsolationMainVM _mainVM;
        /// <summary>
        /// Measurement position that receives the imported octave and supplies the new document's
        /// MeasureType.
        /// </summary>
        private MisurePosizione _selectedElement;
        /// <summary>
        /// Parsed time history of the current file; it is replaced on each successful parse, reset
        /// on failure, and attached to the Misura built on OK.
        /// </summary>
        private TimeHistory _timeHistory = new TimeHistory();

        private string _name = string.Empty;
        private string _label = string.Empty;
        /// <summary>
        /// Each default takes the first entry of its static option array. Static fields are
        /// initialized before any instance exists, so it does not matter that these arrays are
        /// declared after the fields that use them.
        /// </summary>
        private string _ponderazione = _ponderazioni[0];
        private static string[] _ponderazioni = new string[] { "Z", "A", "C" };
        private static string[] _spectreAverageTypes = new string[] { "INST", "AVG", "MAX", "MIN" };
        private string _spectreAverageType = _spectreAverageTypes[0];
        private static string[] _spectreAverageWeights = new string[] { "LIN", "FAST", "SLOW" };
        private string _spectreAverageWeight = _spectreAverageWeights[0];
        private DateTime _startTimestamp = DateTime.Now;
        private double _period = 100;
        private string _importPath = string.Empty;

        private RadObservableCollection<double> _bands = new RadObservableCollection<double>();
        private RadObservableCollection<NsTablePlot> _spectralValues = new RadObservableCollection<NsTablePlot>();

        /// <summary>
        /// Assigning ImportPath already parses the remembered file, before _mainVM and
        /// _selectedElement are set; the parse touches only this view model's own state. If there
        /// is no file or the parse fails, Bands is empty and Bands.Count &gt; 8 is false.
        /// </summary>
        public ManualImportMeasurementVM(IsolationMainVM mainVM, MisurePosizione selectedElement)
        {
            _lastUsed = Configurator.Instance.GetLastUsedFile(SaveFileNameType.ImportMeasCSV);

            ImportPath = _lastUsed?.FullPath ?? string.Empty;

            this.Label = OctaveMeasureDoc.SetLabel(this.Ponderazione, Bands.Count > 8, SpectreAverageWeight, SpectreAverageType);

            _mainVM = mainVM;

            _selectedElement = selectedElement;
        }

        /// <summary>
        /// True only with a path, at least one band, at least one parsed row and a non-empty Name.
        /// The Label setter also raises it, although Label is not part of the check.
        /// </summary>
        public bool CanAccept => !string.IsNullOrEmpty(ImportPath) && this.Bands.Count > 0 && this.SpectralValues.Count > 0 && !string.IsNullOrEmpty(Name);

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged("CanAccept");
            }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
                OnPropertyChanged("CanAccept");
            }
        }

        public string Ponderazione
        {
            get { return _ponderazione; }
            set
            {
                _ponderazione = value;
                OnPropertyChanged("Ponderazione");
                // Bands.Count > 8 is the boolean passed to SetLabel: a file with 9 or more bands
                // gives true, one with 8 or fewer gives false.
                this.Label = OctaveMeasureDoc.SetLabel(this.Ponderazione, this.Bands.Count > 8, SpectreAverageWeight, SpectreAverageType);
            }
        }
        public string[] Ponderazioni => _ponderazioni;

        public string SpectreAverageType
        {
            get { return _spectreAverageType; }
            set
            {
                _spectreAverageType = value;
                OnPropertyChanged("SpectreAverageType");
                this.Label = OctaveMeasureDoc.SetLabel(this.Ponderazione, this.Bands.Count > 8, SpectreAverageWeight, SpectreAverageType);
            }
        }
        public string[] SpectreAverageTypes => _spectreAverageTypes;

        public string SpectreAverageWeight
        {
            get { return _spectreAverageWeight; }
            set
            {
                _spectreAverageWeight = value;
                OnPropertyChanged("SpectreAverageWeight");
                this.Label = OctaveMeasureDoc.SetLabel(this.Ponderazione, this.Bands.Count > 8, SpectreAverageWeight, SpectreAverageType);
            }
        }
        public string[] SpectreAverageWeights => _spectreAverageWeights;

        /// <summary>
        /// Changing the start time or the period reparses the whole file, because both are passed
        /// to FromCsvWithBands to build the time history.
        /// </summary>
        public DateTime StartTimestamp
        {
            get { return _startTimestamp; }
            set { _startTimestamp = value; OnPropertyChanged("StartTimestamp"); SetValuesAndBand(); }
        }
        public double Period
        {
            get { return _period; }
            set { _period = value; OnPropertyChanged("Period"); SetValuesAndBand(); }
        }
        public string ImportPath
        {
            get { return _importPath; }
            // Setting the path reparses at once. An empty path or an extension other than .csv or
            // .txt leaves the previous bands, values and time history in place.
            set
            {
                _importPath = value;
                OnPropertyChanged("ImportPath");
                OnPropertyChanged("CanAccept");
                SetValuesAndBand();
            }
        }
        
        public RadObservableCollection<double> Bands
        {
            get { return _bands; }
            // Listeners of UpdateValues receive the new band list; the label follows the band count.
            set { _bands = value; OnPropertyChanged("Bands"); OnPropertyChanged("CanAccept"); UpdateValues?.Invoke(Bands.ToArray()); Label = OctaveMeasureDoc.SetLabel(Ponderazione, Bands.Count > 8, SpectreAverageWeight, SpectreAverageType); }
        }
        public RadObservableCollection<NsTablePlot> SpectralValues
        {
            get { return _spectralValues; }
            set { _spectralValues = value; OnPropertyChanged("SpectralValues"); OnPropertyChanged("CanAccept"); }
        }

        private RelayCommand? _BrowseImportFileCommand;
        public RelayCommand BrowseImportFileCommand
        {
            get
            {
                if (_BrowseImportFileCommand == null)
                    _BrowseImportFileCommand = new RelayCommand(BrowseImportFileCommand_Execute, BrowseImportFileCommand_CanExecute);
                return _BrowseImportFileCommand;
            }
        }
        /// <summary>
        /// Remembers the current path first so the dialog opens in its folder. With nothing
        /// remembered, it falls back to Import.csv beside the executing assembly, or in My
        /// Documents when that folder is unknown. A result is taken only when exactly one file is
        /// chosen, and that file is remembered again.
        /// </summary>
        private void BrowseImportFileCommand_Execute(object obj)
        {
            var lastUsed = _lastUsed;
            if (!string.IsNullOrEmpty(ImportPath))
            {
                Configurator.Instance.AddLastUsedFile(SaveFileNameType.ImportMeasCSV, ImportPath);
                lastUsed = Configurator.Instance.GetLastUsedFile(SaveFileNameType.ImportMeasCSV);
            }
            if (lastUsed == null)
                lastUsed = new UsedFileName(
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Import.csv"));
            if (lastUsed != null)
            {
                var res = ResourceDictionaries.Utility.GetOpenPath(ImportPath, lastUsed.Dir, ".csv", "", ResourceDictionaries.Utility.LoadString("FileCsvFilter")!, false);
                if (res?.Count == 1)
                {
                    ImportPath = res[0];
                    Configurator.Instance.AddLastUsedFile(SaveFileNameType.ImportMeasCSV, ImportPath);
                }
            }
        }
        private bool BrowseImportFileCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Sends the current bands to the UpdateValues callback again without changing them.
        /// </summary>
        public void InvlokeUpdateValues()
        {
            UpdateValues?.Invoke(Bands.ToArray());
        }

        /// <summary>
        /// Built from the current settings; Bands is copied into a new list, so later changes to
        /// the collection do not reach the returned document.
        /// </summary>
        public OctaveMeasureDoc GetOctaveMeasureDoc()
        {
            return new OctaveMeasureDoc(Label, Ponderazione, Period, SpectreAverageType, SpectreAverageWeight, new List<double>(Bands), Name);
        }

        private RelayCommand? _okCommand;
        public RelayCommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                    _okCommand = new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
                return _okCommand;
            }
        }
        /// <summary>
        /// Does nothing without a current project. The new document gets a fresh GUID as its Id,
        /// and the Misura carries the parsed time history. The measurement is filed under
        /// third-octave or octave measures according to omd.Third, then the project is saved
        /// through its database form.
        /// </summary>
        private void OkCommand_Execute(object obj)
        {
            var omd = GetOctaveMeasureDoc();
            if (omd != null && _mainVM.CurrentProject != null)
            {
                var doc = new NsDocument(
                    new Document()
                    {
                        OriginalPath = ImportPath,
                        Name = Name
                    },
                    _mainVM.CurrentProject);
                doc.Id = Guid.NewGuid().ToString();
                var mis = new Misura(omd)
                {
                    MainTimeHistory = _timeHistory
                };
                doc.NuoveMisure.Add(mis);
                doc.MeasureType = _selectedElement.MeasureType;
                if (omd.Third)
                    doc.CategoryMisure.ThirdOctaveMeasures.Add(mis);
                else
                    doc.CategoryMisure.OctaveMeasures.Add(mis);
                _mainVM.CurrentProject.AddDocuments(new List<NsDocument>() { doc });
                _selectedElement.AddOctave(omd);
                // salvataggio
                ProjectManager.SaveProject(_mainVM.CurrentProject.GetDbProject());
            }
        }
        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// The extension is compared after ToLower, so .CSV and .TXT are accepted too.
        /// FromCsvWithBands returns the time history paired with its bands. Each time-history row
        /// becomes one NsTablePlot with one cell per value, and each cell holds a one-element list;
        /// for example, a row of 3 values gives 3 cells.
        /// </summary>
        private void SetValuesAndBand()
        {
            try
            {
                if (!string.IsNullOrEmpty(_importPath))
                {
                    if (Path.GetExtension(ImportPath.ToLower()) == ".csv" || Path.GetExtension(ImportPath.ToLower()) == ".txt")
                    {
                        var tupHistory = TimeHistory.FromCsvWithBands(ImportPath, StartTimestamp, Period);
                        this.Bands = new RadObservableCollection<double>(tupHistory.Item2.ToList());
                        _timeHistory = tupHistory.Item1;
                        List<NsTablePlot> values = new List<NsTablePlot>();
                        for (int i = 0; i < _timeHistory.Count; i++)
                        {
                            values.Add(new NsTablePlot()
                            {
                                TimeStamp = _timeHistory.Timestamps[i],
                                Values = _timeHistory.Values[i].Select(v => new TablePlotCell()
                                {
                                    CellValue = new() { v }
                                }).ToList()
                            });
                        }
                        this.SpectralValues = new RadObservableCollection<NsTablePlot>(values);
                    }
                }
            }
            catch (Exception e)
            {
                BaseLogged.log.Error(e);
                // A file that fails to parse leaves nothing of the one read before it.
                _timeHistory = new TimeHistory();
                this.Bands = new RadObservableCollection<double>();
                this.SpectralValues = new RadObservableCollection<NsTablePlot>();
            }
        }
        /// <summary>
        /// Callback that receives the band array whenever Bands is replaced or InvlokeUpdateValues
        /// runs; call sites use ?. so it may stay null.
        /// </summary>
        public Action<double[]> UpdateValues { get; set; }
    }
}
