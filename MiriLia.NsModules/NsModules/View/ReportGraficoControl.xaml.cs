using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>A chart added to the report, over ReportGraficoVM.</summary>
    public partial class ReportGraficoControl : UserControl
    {
        public ReportGraficoControl()
        {
            InitializeComponent();
        }
    }
}
