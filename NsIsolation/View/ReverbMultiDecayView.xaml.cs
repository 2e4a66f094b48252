/*
 * Code-behind for a window that shows reverberation decays in Telerik tiles, one per
 * TimeHistoryAndDecay item, with a ReverbMultiDecayVM built in the constructor as data context.
 * When a tile's plot loads, a ScottPlotReverbTime draws that band's time history and decay line.
 * When its header loads, the header gets the band name. Maximizing or restoring a tile reapplies
 * the plot padding for that state.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsModules.ResourceDictionaries.View;
using ScottPlot;
using System;
using System.Linq;
using System.Windows;
using MiriLia.NsModules.NsIsolation.Model;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Logica di interazione per ReverbMultiDecayView.xaml
    /// </summary>
    public partial class ReverbMultiDecayView : OkCancelWindow
    {
        public ReverbMultiDecayVM? ViewModel => base.DataContext as ReverbMultiDecayVM;

        /// <summary>
        /// The plot is built only when the analysis has an active reverberation table and the plot
        /// sits in a tile whose data item is a TimeHistoryAndDecay; otherwise the tile stays empty.
        /// </summary>
        private void SinglePlot_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is WpfPlot wpf)
            {
                if (this.DataContext is ReverbMultiDecayVM vm)
                {
                    if (vm.MainVM?.AnalisiAttiva?.Reverberation.TableActive != null)
                    {
                        if (wpf.GetVisualParent<RadTileViewItem>() is { DataContext: TimeHistoryAndDecay thad } rtvi)
                        {
                            var sp = new ScottPlotReverbTime(wpf, Window.GetWindow(this), vm.MainVM.AnalisiAttiva.Reverberation.TableActive, "", vm);
                            sp.MinimizePlot();
                            // Draws the band's time history in black under a new random id, using
                            // the history's own period and the tile's band index.
                            sp.TimeHistoryMulti(thad.TimeHistory, Guid.NewGuid().ToString(), "", null, thad.TimeHistory.Period, default(Db.UnitàDiMisura), misuraColor: System.Drawing.Color.Black, bandSelectedIndex: thad.BandIndex);
                            // Table updates are turned off only for the decay-line drawing, and
                            // the previous setting is restored afterwards.
                            var canUpdateTable = sp.CanUpdateTable;
                            sp.CanUpdateTable = false;
                            sp.DrawDecayLine(thad.Decay, thad.Dinamica, false, true);
                            sp.CanUpdateTable = canUpdateTable;
                        }
                    }
                }
            }
        }

        private void HeaderPlot_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBlock wpf)
            {
                if (this.DataContext is ReverbMultiDecayVM vm && vm.MainVM != null)
                {
                    if (wpf.GetVisualParent<RadTileViewItem>() is { DataContext: TimeHistoryAndDecay thad })
                    {
                        // BandIndex indexes the view model's band names, so the header shows that
                        // band's label.
                        wpf.Text = vm.Bands[thad.BandIndex];
                    }
                }
            }
        }

        private void RadTileView_TileStateChanged(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (e.OriginalSource is RadTileViewItem rtvi)
            {
                if (this.DataContext is ReverbMultiDecayVM vm)
                {
                    if (vm.MainVM != null)
                    {
                        var wpf = rtvi.ChildrenOfType<WpfPlot>();
                        // A tile holding anything other than exactly one plot is left unchanged.
                        if (wpf.Count() == 1)
                        {
                            // A new IsolationPlotMisura wraps the existing plot only to reset its
                            // padding: the larger bottom padding when maximized, the compact
                            // layout otherwise.
                            IsolationPlotMisura spm = new IsolationPlotMisura(wpf.First(), vm.MainVM);
                            if(rtvi.TileState == Telerik.Windows.Controls.TileViewItemState.Maximized)
                            {
                                spm.MaximizePlot();
                            }
                            else
                            {
                                spm.MinimizePlot();
                            }
                        }
                    }
                }
            }
        }

        public ReverbMultiDecayView(ReverbTimePlotVM rtp, IAnalisiAttiva analisi, DinamicaSpectreValue detail)
        {
            InitializeComponent();
            this.DataContext = new ReverbMultiDecayVM(rtp, analisi, detail);
        }
    }
}
