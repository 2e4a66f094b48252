using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using ScottPlot;

namespace MiriLia.NsModules.NsIsolation.View.ScottPlott
{
    /// <summary>
    /// The plot of an insulation index per band with its reference curve and the shifted one
    /// (the rows of IndexesTableVM but the deviations), as EquipmentSpectralIndex does for an equipment.
    /// </summary>
    public class ScottPlotSpectralIndex : ScottPlotSpectralBase, IPlotterSpectralIndex
    {
        private readonly IndexesPlotVM _plotVM;

        public ScottPlotSpectralIndex(WpfPlot control, IsolationMainVM mainVM, IndexesPlotVM vm) : base(control, mainVM)
        {
            _plotVM = vm;
            _spectralVM = vm;
        }

        public IndexEnum Index { get; set; }

        protected override string GetParametroName(int type)
        {
            return Enum.GetName(typeof(LevelsPlotEnum), (LevelsPlotEnum)type) ?? string.Empty;
        }

        public override void DrawSpectrals(IEnumerable<SpectreValue> values, IEnumerable<NsCursor> cursori, bool clear = true, bool isMedium = true)
        {
            base.DrawSpectrals(values.Where(v => v.Type != LevelsPlotEnum.Deviance), cursori, clear, isMedium);
            ShowReference(_plotVM.ViewShiftedReference);
            PlotCtl.Title(Index.ToDescription());
            PlotCtl.XAxis.Label(Utility.LoadString("AxisFrequencyLabel"));
            // The report waits for the bars before it takes the plot's image.
            (_mainVM as IsolationMainVM)?.BarsDrawn.Set();
        }

        /// <summary>Shows or hides the reference curve and the shifted one as the flags say.</summary>
        public void ShowReference(ReferenceViewEnum referenceView)
        {
            if (_spettri.TryGetValue(LevelsPlotEnum.Reference.ToString(), out var reference))
                reference.IsVisible = referenceView.HasFlag(ReferenceViewEnum.Reference);
            if (_spettri.TryGetValue(LevelsPlotEnum.ShiftedReference.ToString(), out var shifted))
                shifted.IsVisible = referenceView.HasFlag(ReferenceViewEnum.ShiftedReference);
            Control.Render();
        }

        public double GetTicksSpace(bool x = false)
        {
            var ticks = x ? PlotCtl.XAxis.GetTicks() : PlotCtl.YAxis.GetTicks();
            return ticks is not null && ticks.Length > 1 ? ticks[1].Position - ticks[0].Position : 1.0;
        }

        protected override string GetTextTooltip((double, double) position, NsCursor cursor)
        {
            return position.Item2.ToString("N1");
        }
    }
}
