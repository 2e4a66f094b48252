/*
 * Tracks which measurements an equipment levels time-history panel shows, along with their colour
 * and checked state, and delegates the drawing to two assignable callbacks, DisplayTimeHistory and
 * ShowTimeHistory. Show adds a measurement only after DisplayTimeHistory reports success, and it
 * reuses an earlier entry so that a previously unchecked measurement is hidden again.
 * VisualizzaMisura is the IVisualizerMisura method that forwards visibility changes.
 * FindMaxForParameter moves the first vertical cursor using the min/max values of a shown
 * measurement.
 */
using MiriLia.NsIsolation.Model.Reports;
using MiriLia.NsIsolation.ViewModel.EquipmentLevels;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.Model.Analysis;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Partitions;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using NsMisuraView = MiriLia.NsModules.ViewModel.NsMisuraView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Telerik.Windows.Data;


namespace MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels
{
    public class EquipmentLevelsTimeHistoryVM : SpectralVMBase, IVisualizerMisura
    {
        #region Fields
        /// <summary>
        /// Caches entries by measurement Id. Clear does not empty it, so a measurement shown again
        /// reuses its entry and checked state.
        /// </summary>
        private Dictionary<string, NsMisuraviewWithColor> _parametriPerMisura = new Dictionary<string, NsMisuraviewWithColor>();
        private string _header = string.Empty;
        private RadObservableCollection<NsMisuraviewWithColor> _misureVisualizzate = new RadObservableCollection<NsMisuraviewWithColor>();
        #endregion

        #region Interface Properties
        public RadObservableCollection<NsMisuraView> MisureAssociabili { get; set; } = new RadObservableCollection<NsMisuraView>();
        #endregion

        #region Constructors
        /// <summary>
        /// MainVM is assigned here; Show and FindMaxForParameter both read it.
        /// </summary>
        public EquipmentLevelsTimeHistoryVM(AnalisiEquipmentVM analisi, IsolationMainVM mainVM)
        {
            Analisi = analisi;
            MainVM = mainVM;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Analisi rappresentata dalla finestra
        /// </summary>
        public AnalisiEquipmentVM Analisi { get; set; }

        /// <summary>
        /// Stringa da visualizzare come Header del controllo
        /// </summary>
        public string Header
        {
            get => _header; set
            {
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public RadObservableCollection<NsMisuraviewWithColor> MisureVisualizzate
        {
            get => _misureVisualizzate; set
            {
                _misureVisualizzate = value;
                OnPropertyChanged(nameof(MisureVisualizzate));
            }
        }
        #endregion

        #region Public Methods
        public void Clear()
        {
            MisureVisualizzate.Clear();
        }

        internal void Show(Misura m)
        {
            log.Debug("Begin");
            try
            {
                // Skips measurements without a main time history, and skips everything when MainVM
                // is not an IsolationMainVM; Header is still updated in both cases.
                if ((m.MainTimeHistory?.Count ?? 0) > 0 && MainVM is IsolationMainVM mvm)
                {
                    // Tells the callback whether this is the first measurement going into an empty
                    // list.
                    var isNuova = MisureVisualizzate.Count == 0;
                    if (CanDisplayParameter(m))
                    {
                        // res is null when no callback is assigned, so nothing is added.
                        var res = DisplayTimeHistory?.Invoke(m, isNuova, mvm.TabCursori.Cursori);
                        if (res == true)
                        {
                            if (_parametriPerMisura.ContainsKey(m.Id))
                            {
                                MisureVisualizzate.Add(_parametriPerMisura[m.Id]);

                                // A reused entry that was unchecked has its curve hidden again
                                // right after it is drawn.
                                if (!_parametriPerMisura[m.Id].IsChecked)
                                {
                                    ShowTimeHistory?.Invoke(m, false);
                                }
                            }
                            else
                            {
                                // New entries start checked and take the measurement's own colour.
                                MisureVisualizzate.Add(new NsMisuraviewWithColor(m, this, true, m.Color));
                                // Last() is the entry just added; the ContainsKey branch above
                                // keeps Add from meeting a duplicate Id.
                                _parametriPerMisura.Add(m.Id, MisureVisualizzate.Last());

                            }
                        }
                    }
                }

                Header = m.Document?.Name ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Errors are only logged. An exception raised before the Header assignment leaves
                // the previous header in place.
                log.Error(ex);
            }
            log.Debug("End");
        }

        /// <summary>
        /// Forwards the visibility request to ShowTimeHistory and logs any exception instead of
        /// throwing it.
        /// </summary>
        public Color VisualizzaMisura(Misura misura, bool visualizza, bool a)
        {
            log.Debug("Begin");
            Color res = default;
            try
            {
                ShowTimeHistory?.Invoke(misura, visualizza);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");
            return res;
        }

        /// <summary>
        /// Accepts only non-octave measurements whose metadata type is INST, whose weighting is A
        /// or C, and which are fast, slow or Leq. For example, an A weighted INST fast measurement
        /// passes, while any other weighting, or any OctaveMeasureDoc, fails.
        /// </summary>
        private bool CanDisplayParameter(Misura m)
        {
            bool canContinue = (m.Metadata is not OctaveMeasureDoc);
            if (canContinue)
            {
                canContinue = (m.Metadata.IsFast || m.Metadata.IsSlow || m.IsLeq())
                && (m.Metadata.ponderation == "A" || m.Metadata.ponderation == "C")
                && m.Metadata.type == "INST";
            }
            return canContinue;
        }

        /// <summary>
        /// Does nothing for an empty id or one not among the shown entries. Otherwise it writes
        /// Item4 of the min/max tuple to the first vertical cursor, so VerticalNsCursors must hold
        /// at least one cursor.
        /// </summary>
        internal void FindMaxForParameter(string id)
        {
            if (!string.IsNullOrEmpty(id) && MainVM is not null)
            {
                var nuovaMisura = MisureVisualizzate.FirstOrDefault(m => m.Misura?.Id == id);
                if (nuovaMisura?.Misura?.MainTimeHistory?.Count > 0)
                {
                    var minMax = nuovaMisura.Misura.MainTimeHistory.GetMinMaxValues();
                    MainVM.TabCursori.VerticalNsCursors[0].PositionXDT = minMax.Item4;
                }
            }
        }
        #endregion


        #region Interface Methods
        /// <summary>
        /// Receives the measurement, whether it is the first one and the current cursors; Show adds
        /// the entry only when this returns true.
        /// </summary>
        public Func<Misura, bool, IEnumerable<NsCursor>, bool> DisplayTimeHistory { get; set; }
        /// <summary>
        /// Called with false to hide a reused unchecked measurement, and with the requested state
        /// from VisualizzaMisura.
        /// </summary>
        public Action<Misura, bool> ShowTimeHistory { get; set; }
        #endregion
    }

    /// <summary>
    /// A list entry that adds a colour which notifies bindings when it changes; the constructor
    /// replaces the default Black with the given colour.
    /// </summary>
    public class NsMisuraviewWithColor : NsMisuraView
    {
        private Color _color = Color.Black;

        public NsMisuraviewWithColor(Misura m, IVisualizerMisura parentVM, bool isChecked, Color color) : base(m, parentVM, isChecked) => Color = color;
        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }
    }
}
