using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>The settings of a statistical analysis, over a ConfAnalisiStatisticaVM.</summary>
    public partial class ConfAnalisiStatisticaControl : UserControl
    {
        public ConfAnalisiStatisticaControl()
        {
            InitializeComponent();
        }
    }
}
