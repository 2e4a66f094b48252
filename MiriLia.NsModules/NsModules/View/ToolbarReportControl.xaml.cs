/*
 * Code-behind for a report toolbar, a Telerik RadToolBar. Its constructor only loads the XAML
 * markup and adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for ToolbarReportControl.xaml
    /// </summary>
    public partial class ToolbarReportControl : RadToolBar
    {
        public ToolbarReportControl()
        {
            InitializeComponent();
        }
    }
}
