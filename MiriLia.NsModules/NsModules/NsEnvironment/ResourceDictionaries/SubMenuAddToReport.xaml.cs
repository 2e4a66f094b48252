using System.Windows;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsEnvironment.ResourceDictionaries
{
    /// <summary>
    /// Logica di interazione per SubMenuAddToReport.xaml
    /// </summary>
    public partial class SubMenuAddToReport : RadMenuItem
    {
        public SubMenuAddToReport()
        {
            // InitializeComponent adds the XAML child item; without it MIAddToDefReport stays null
            // and the submenu is empty.
            InitializeComponent();
        }
    }
}
