/*
 * Code-behind for a Telerik RadMenuItem; its items and appearance come entirely from the paired
 * XAML markup.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsEnvironment.ResourceDictionaries
{
    /// <summary>
    /// Logica di interazione per MenuOperazioniTemplate.xaml
    /// </summary>
    public partial class MenuOperazioniTemplate : RadMenuItem
    {
        public MenuOperazioniTemplate()
        {
            // Applies the XAML definition; without this call the item has no markup-defined
            // content.
            InitializeComponent();
        }
    }
}
