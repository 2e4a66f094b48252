/*
 * Shows the octave-band spectrum of one active measure at a chosen instant, and keeps the
 * equipment levels table and the analysis indexes in step with that instant. LoadMisura stores the
 * measure and fetches its time history when that history is empty. Setting Timestamp then plots
 * the measure on the UI thread once the plot control exists, refreshes the table and asks the
 * analysis to update its indexes. The plot reads _misuraAttiva only when the dispatched call runs,
 * so the measure loaded by then is the one drawn.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels
{
    public class EquipmentLevelsSpectralVM : SpectralHistogramVM
    {
        private Misura _misuraAttiva;
        private DateTime _timestamp = DateTime.MinValue;
        private string _header = string.Empty;

        public EquipmentLevelsSpectralVM(AnalisiEquipmentVM analisi, IsolationMainVM mainVM) : base(mainVM, ModulesEnum.NsIsolation)
        {
            Analisi = analisi;
        }
        public AnalisiEquipmentVM Analisi { get; set; }

        public DateTime Timestamp
        {
            // Equal values are ignored, so setting the same instant again neither redraws nor
            // recalculates. ShowSpectral returns at once and draws later, so the table and indexes
            // can update before the plot does.
            get => _timestamp; set
            {
                if (_timestamp != value)
                {
                    _timestamp = value;
                    OnPropertyChanged(nameof(Timestamp));

                    ShowSpectral();
                    UpdateTable();
                    Analisi.UpdateIndex();
                }
            }
        }

        public string Header
        {
            get => _header; set
            {
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        internal void LoadMisura(Misura m)
        {
            log.Debug("Begin");
            try
            {
                // Only an existing but empty history is fetched; a null history is left as is, and
                // mb then skips plotting. Any exception, including one from a null m, is logged
                // and leaves the previously active measure in place.
                if (m.MainTimeHistory?.Count == 0)
                {
                    m.MainTimeHistory = MiriLia.NsModules.Db.TimeSerie.GetTimeHistoryByDocId4(m.Id, m.Name, m.Metadata.period, true);
                }

                _misuraAttiva = m;
            }
            catch (Exception ex)
            { log.Error(ex); }
            log.Debug("End");
        }

        private void UpdateTable()
        {
            Analisi.Levels.Table.SetValues(Timestamp, Analisi.MisuraSelected);
        }

        /// <summary>
        /// Polls every 100 ms on a pool thread until the base class's ScottPlott is set, then runs
        /// mb through the dispatcher so that drawing and bound-property changes happen on the UI
        /// thread.
        /// </summary>
        private void ShowSpectral()
        {
            Task.Run(() =>
            {
                while (ScottPlott == null)
                {
                    Task.Delay(100).Wait();
                }
                return;
            }).ContinueWith(t =>
            {
                Application.Current.Dispatcher.Invoke(mb);
            });
        }
        private void mb()
        {
            // Draws only when the active measure has samples, the plotter can draw histograms and
            // the metadata is an octave document; otherwise the plot and Header keep their
            // previous content. IndexOf yields -1 for a FirstBand or LastBand missing from the
            // document's band list.
            if ((_misuraAttiva?.MainTimeHistory?.Count > 0) && (ScottPlott is IPlotterHistogram plotterHistogram) && (_misuraAttiva.Metadata is OctaveMeasureDoc omd))
            {
                int startIndex = omd.bands.IndexOf(Analisi.FirstBand);
                int endIndex = omd.bands.IndexOf(Analisi.LastBand);
                SetFilterIndexes(startIndex, endIndex);
                plotterHistogram.PlotSpectralHistogram(_misuraAttiva.MainTimeHistory, Timestamp, omd, UnitàDiMisura.AcousticalQuantities_Db);
                // The millisecond part is appended after a comma, padded on the right with zeros
                // to three characters.
                Header = $"{_misuraAttiva?.Document?.Name ?? string.Empty} - {Timestamp},{Timestamp.Millisecond.ToString().PadRight(3, '0')}";
            }
        }

    }
}
