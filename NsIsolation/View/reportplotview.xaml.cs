/*
 * Plain window, not an OkCancelWindow, that plots one index for a report partition at a source
 * position. All plotted data comes from the IndexesPlotVM set as its data context.
 */
using MiriLia.NsAnalysisBase.Db;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using System.Windows;
using System.Windows.Controls;
using ScottPlot.WPF;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for ReportPlotView.xaml
    /// </summary>
    public partial class ReportPlotView : Window
    {
        public ReportPlotView(NsIsolation.ViewModel.IsolationMainVM mainVM, IBuildingReport partition, SourcePosition pos, IndexElement index)
        {
            InitializeComponent();
            // IndexesPlotVM takes the index before the partition, the reverse of this
            // constructor's parameter order.
            DataContext = new IndexesPlotVM(mainVM, index, partition, pos);
        }
    }
}
