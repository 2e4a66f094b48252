using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>The sources of a view drawn as bars over their intervals, under the plot that owns them.</summary>
    public partial class PlotSorgentiControl : UserControl
    {
        public PlotSorgentiControl()
        {
            InitializeComponent();
        }
    }
}
