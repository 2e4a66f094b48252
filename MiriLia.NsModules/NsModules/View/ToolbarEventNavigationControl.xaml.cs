/*
 * Code-behind for an event navigation toolbar, a Telerik RadToolBar whose constructor only loads
 * its markup.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for ToolbarEventNavigationControl.xaml
    /// </summary>
    public partial class ToolbarEventNavigationControl : RadToolBar
    {
        public ToolbarEventNavigationControl()
        {
            InitializeComponent();
        }
    }
}
