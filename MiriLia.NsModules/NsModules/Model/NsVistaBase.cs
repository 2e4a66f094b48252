/*
 * Represents a view that tracks its active plot and every IPlotter assigned to it, and removes
 * itself from the main view model. Close clears the plot state, drops the cursor show/hide action
 * and disposes the plot stored under Id, removes the view from TabViste2, passes PaneId and PlotId
 * to RemoveVista, and closes the cursor tab once no views remain.
 */
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.Model
{
    public class NsVistaBase : ElementBase
    {
        public TreeViewItemType VistaType { get; set; }
        private object _currentPlot;
        public object CurrentPlot
        {
            get => _currentPlot!;
            set
            {
                if (_currentPlot != value)
                {
                    _currentPlot = value;
                    // Values that are not IPlotter become current without being tracked, and an
                    // IPlotter already in the list is not added twice.
                    if (_currentPlot is IPlotter) if (!Plotters.Contains(_currentPlot)) Plotters.Add((IPlotter)_currentPlot);
                }
            }
        }
        public List<string> PlotId { get; set; } = [];

        #region astrazione dal tipo di plot utilizzato
        public List<IPlotter> Plotters { get; set; } = [];
        #endregion

        public string PaneId { get; set; } = null!;
        internal virtual void RemoveCursor(NsCursor c) { }

        internal void Close(MainWindowViewModel mainVM)
        {
            // Assigning null never removes entries from Plotters, so the list is cleared
            // explicitly next.
            this.CurrentPlot = null;
            Plotters.Clear();
            if (mainVM.ComandiGrafici.ShowHideCursorAction.ContainsKey(Id))
            {
                mainVM.ComandiGrafici.ShowHideCursorAction.Remove(Id);
            }
            if (mainVM.Plots.ContainsKey(Id))
            {
                mainVM.Plots[Id].Dispose();
                mainVM.Plots.Remove(Id);
            }

            mainVM.TabViste2.Remove(this);
            mainVM.RemoveVista?.Invoke(PaneId, PlotId);
            if (mainVM.TabViste2.Count == 0)
            {
                mainVM.TabCursori.CloseVista();
            }
        }
    }
}
