using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// A table of a plotted series: the host fills Grid's columns and binds its rows.
    /// </summary>
    public partial class PlotTableControl : UserControl
    {
        public PlotTableControl()
        {
            InitializeComponent();
        }
    }
}
