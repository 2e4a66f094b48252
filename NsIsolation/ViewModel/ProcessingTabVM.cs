using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using NsMisuraView = MiriLia.NsModules.NsIsolation.Model.NsMisuraView;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// The processing tab: the project's documents with their measurements; a measurement opens in
    /// the document host with its time-history plot and, when it has spectra, its spectral views.
    /// </summary>
    public class ProcessingTabVM : ViewModelBase
    {
        private readonly IsolationMainVM _mainVM;
        private ObservableCollection<ProcessingDocument> _documenti = new ObservableCollection<ProcessingDocument>();

        public ProcessingTabVM(IsolationMainVM mainVM)
        {
            _mainVM = mainVM;
            ShowMeasurementCommand = new RelayCommand(p => ShowMeasurement(p as NsMisuraView), p => p is NsMisuraView);
            DownloadMeasurementsCommand = new RelayCommand(p => DownloadMeasurements(), p => DownloadFunction != null && _mainVM.CurrentProject != null);
            RemoveMeasurementsCommand = new RelayCommand(p => RemoveMeasurementsAction?.Invoke(), p => RemoveMeasurementsAction != null && _mainVM.CurrentProject != null);
            SelectAllCommand = new RelayCommand(p => SelectAll(), p => Documenti.Count > 0);
        }

        /// <summary>The project's documents, each with its measurements.</summary>
        public ObservableCollection<ProcessingDocument> Documenti { get => _documenti; private set { _documenti = value; OnPropertyChanged(nameof(Documenti)); } }

        /// <summary>The plot of each measurement opened, by plot id.</summary>
        public Dictionary<string, IsolationPlotVM> Plots { get; } = new Dictionary<string, IsolationPlotVM>();

        /// <summary>Set by the document host: opens the time-history pane of a measurement.</summary>
        public Action<NsMisuraView, PlotVM, bool> ShowMeasurementAction { get; set; }

        /// <summary>Set by the document host: opens the spectral pane of a measurement.</summary>
        public Action<NsMisuraView, PlotVM> ShowMeasurementSpectralAction { get; set; }

        /// <summary>Set by the tab: asks the user for sessions to download.</summary>
        public Func<ConcurrentDictionary<string, Dl5>> DownloadFunction { get; set; }

        /// <summary>Set by the main window: lets the user remove measurements from the project.</summary>
        public Action RemoveMeasurementsAction { get; set; }

        public RelayCommand ShowMeasurementCommand { get; }
        public RelayCommand DownloadMeasurementsCommand { get; }
        public RelayCommand RemoveMeasurementsCommand { get; }
        public RelayCommand SelectAllCommand { get; }

        /// <summary>The id of the plot of a measurement: its document's id and its own.</summary>
        public static string GetPlotId(Misura misura) => $"{misura?.Document?.Id}/{misura?.Id}";

        public IsolationPlotVM GetPlot(Misura misura) => Plots.GetValueOrDefault(GetPlotId(misura));

        /// <summary>Lists the documents and their measurements.</summary>
        public void SetMeasurements(IEnumerable<NsDocument> documenti)
        {
            Documenti = new ObservableCollection<ProcessingDocument>((documenti ?? Enumerable.Empty<NsDocument>())
                .Select(d => new ProcessingDocument(d, d.Misure.Select(m => new NsMisuraView(m, null)).ToList())));
        }

        /// <summary>Shows a new mask on the spectral views of the measurements open.</summary>
        public void MaskSpectrals(NsSorgente mask)
        {
            foreach (var plot in Plots.Values)
                plot.SpectralColorMapVM?.ScottPlott?.HilightTimeHistory(mask, false, true, false);
        }

        private void ShowMeasurement(NsMisuraView misura)
        {
            // A double click beside the rows hands the command no measurement.
            if (misura == null)
                return;
            string id = GetPlotId(misura.Misura);
            if (!Plots.TryGetValue(id, out var plot))
            {
                plot = new IsolationPlotVM(_mainVM) { PlotId = id, Title = misura.Display };
                Plots[id] = plot;
            }
            // The samples are read from the store the first time the measurement is opened.
            if (misura.Misura.MainTimeHistory == null || misura.Misura.MainTimeHistory.Count == 0)
                misura.Misura.LoadTimeHistory();
            _mainVM.MisuraSelected = misura.Misura;
            _mainVM.Plot = plot;
            ShowMeasurementAction?.Invoke(misura, plot, true);
            if (misura.IsSpectral)
                ShowMeasurementSpectralAction?.Invoke(misura, plot);
        }

        private void DownloadMeasurements()
        {
            var sessioni = DownloadFunction();
            if (sessioni?.Count > 0 && _mainVM.CurrentProject is NsProject project)
            {
                project.AddDocuments(sessioni);
                SetMeasurements(project.NsDocs);
            }
        }

        private void SelectAll()
        {
            bool tutte = Documenti.SelectMany(d => d.Misure).Any(m => !m.IsChecked);
            foreach (var misura in Documenti.SelectMany(d => d.Misure))
                misura.IsChecked = tutte;
        }
    }

    /// <summary>A document of the processing tab with the views of its measurements.</summary>
    public class ProcessingDocument
    {
        public ProcessingDocument(NsDocument document, List<NsMisuraView> misure)
        {
            Document = document;
            Misure = misure;
        }

        public NsDocument Document { get; }
        public string Name => Document.Name;
        public List<NsMisuraView> Misure { get; }
    }
}
