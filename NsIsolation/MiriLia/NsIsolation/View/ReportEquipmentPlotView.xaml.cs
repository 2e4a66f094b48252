using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.View.ScottPlott;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsUtility;

namespace MiriLia.NsIsolation.View
{
    /// <summary>
    /// Hidden window that draws an equipment's spectrum for its report, so that the report can take
    /// the picture (GetBitmap).
    /// </summary>
    public partial class ReportEquipmentPlotView : Window
    {
        private readonly ScottPlotSpectralIndex _plot;

        public ReportEquipmentPlotView(IsolationMainVM mainVM, SpectreValue sv, BuildingEquipment be)
        {
            InitializeComponent();
            var vm = new IndexesPlotVM(mainVM, null, be) { Bands = sv.Bands.ToList() };
            DataContext = vm;
            _plot = new ScottPlotSpectralIndex(PlotEquipment, mainVM, vm);
            vm.Plot = _plot;
            _plot.DrawSpectrals(new[] { sv }, Array.Empty<NsCursor>());
            // The title names the equipment's spectrum (its time constant), not an insulation index.
            PlotEquipment.Plot.Title(be.Indexes.SpectreLabel);
            PlotEquipment.Render();
        }

        /// <summary>The spectrum as drawn.</summary>
        public Bitmap GetBitmap() => _plot.GetCurrentBitmap(0, 0);
    }
}
