/*
 * Drives the reverberation decay plot from a shared reverberation table. The three Show flags are
 * each sent in full to the table as its active-row selection, and the Header text is refreshed
 * after every change. Attaching the first plotter makes the table recompute its dynamic range, and
 * DinamicaChanged redraws the plot from the table's active rows with the main view model's
 * cursors. A lazily created command copies the plot's current bitmap to the clipboard.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Equipment;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.Settings.Equipment;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;


namespace MiriLia.NsModules.NsIsolation.ViewModel.Reverberation
{
    public class ReverbDecayPlotVM : SpectralVMBase
    {
        public ReverbDecayPlotVM(IsolationMainVM mainVM, ReverbTableVM table) : base(mainVM)
        {
            // Starts with the third-octave band list from the octave measure document.
            Bands= OctaveMeasureDoc.GetThirdBands().ToList();
            _mainVM = mainVM;
            this.Table = table;
        }

        public ReverbTableVM Table
        {
            get;set;
        }

        private IPlotterSpectralDecay _plot;
        private IsolationMainVM _mainVM;

        public IPlotterSpectralDecay Plot
        {
            get
            {
                return _plot;
            }
            set
            {
                if (_plot != value)
                {
                    var oldValue = _plot;
                    _plot = value;
                    // The table is asked to recompute only when a plotter appears where there was
                    // none, either on first attach or after the plotter was cleared, and never
                    // when one plotter replaces another.
                    if (oldValue == null && this.Table!=null)
                    {
                        this.Table.ChangeDinamica(false,false);
                    }
                    OnPropertyChanged("Plot");
                }
            }
        }
        /// <summary>
        /// Each of the three flag setters sends all three current values to the table, not just the
        /// one that changed.
        /// </summary>
        public bool ShowRTGlobals
        {
            get
            {
                return _showRTGlobals;
            }
            set
            {
                _showRTGlobals = value;
                OnPropertyChanged("ShowRTGlobals");
                SetActiveRow();
            }
        }
        public bool ShowRTAverage
        {
            get
            {
                return _showRTAverage;
            }
            set
            {
                _showRTAverage = value;
                OnPropertyChanged("ShowRTAverage");
                SetActiveRow();
            }
        }
        public bool ShowRTDetail
        {
            get
            {
                return _showRTDetail;
            }
            set
            {
                _showRTDetail = value;
                OnPropertyChanged("ShowRTDetail");
                SetActiveRow();
                // Hiding the detail rows also hides the quality indexes of the active partition's
                // reverberation. Showing the details again does not turn them back on.
                if(!this._showRTDetail && this._mainVM.PartitionAttiva!=null)
                {
                    this._mainVM.PartitionAttiva.Reverberation.ShowQualityIndexes= false;
                }
            }
        }
        /// <summary>
        /// The dynamic range in the header is read from the main view model's active analysis, not
        /// from this plot's own Table.
        /// </summary>
        public string Header
        {
            get
            {
                string header = string.Empty;
                var kind = this._mainVM?.AnalisiAttiva?.Reverberation?.TableActive;
                if (kind!=null)
                {
                    var dinamica = this._mainVM.AnalisiAttiva.Reverberation.TableActive.Dinamica;
                    // With globals shown the header is a fixed string. Otherwise the dynamic range
                    // fills the placeholder of the per-range header.
                    header =ShowRTGlobals ? ResourceDictionaries.Utility.LoadString("ReverberationTimePlotGlobalsHeader") : string.Format(ResourceDictionaries.Utility.LoadString("ReverberationTimePlotHeader"), dinamica);
                }
                return header;
            }
        }

        /// <summary>
        /// Redraws only when a plotter is attached, the table has at least one active row and a
        /// main view model exists.
        /// </summary>
        public void DinamicaChanged()
        {
            if (this.Plot != null && Table.SpectreActiveRow.Count > 0 && this.MainVM != null)
            {
                this.Plot.DrawSpectrals(Table.SpectreActiveRow.Select(r => r.Value), this.MainVM.TabCursori.Cursori, true, true);
            }
        }
        /// <summary>
        /// The command is created on first access and that same instance is returned afterwards.
        /// </summary>
        public RelayCommand CopyBitmapCommand
        {
            get
            {
                if (this._copyBitmapCommand == null)
                {
                    this._copyBitmapCommand = new RelayCommand(CopyBitmapCommand_Execute, CopyBitmapCommand_CanExecute);
                }
                return this._copyBitmapCommand;
            }
        }
        private void CopyBitmapCommand_Execute(Object obj)
        {
            // A plot that has no plotter attached gives a null bitmap, so nothing reaches the
            // clipboard.
            Bitmap bitmap = this.Plot?.GetCurrentBitmap(0d, 0d);
            if (bitmap != null)
            {
                Clipboard.SetImage(ResourceDictionaries.Utility.ConvertToSource(bitmap));
            }
        }
        /// <summary>
        /// Always returns true, so the copy command is always enabled.
        /// </summary>
        private bool CopyBitmapCommand_CanExecute(Object obj)
        {
            return true;
        }
        private RelayCommand _copyBitmapCommand;
        private bool _showRTAverage;
        /// <summary>
        /// Defaults show global and detail rows and hide the average rows, matching what the table
        /// gets on the first flag change.
        /// </summary>
        private bool _showRTGlobals=true;
        private bool _showRTDetail=true;
        /// <summary>
        /// Raises Header on every call, even when there is no table, because the header text
        /// depends on the ShowRTGlobals flag.
        /// </summary>
        private void SetActiveRow()
        {
            if (this.Table != null)
            {
                this.Table.SetActiveRow(this._showRTGlobals, this._showRTAverage, this._showRTDetail);
            }
            OnPropertyChanged("Header");
        }
    }
}
