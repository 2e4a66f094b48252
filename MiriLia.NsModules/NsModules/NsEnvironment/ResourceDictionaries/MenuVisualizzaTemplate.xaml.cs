/*
 * Code-behind for a Telerik RadMenuItem that adds no logic and takes all content from its XAML.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsEnvironment.ResourceDictionaries
{
    /// <summary>
    /// Logica di interazione per MenuVisualizzaTemplate.xaml
    /// </summary>
    public partial class MenuVisualizzaTemplate : RadMenuItem
    {
        public MenuVisualizzaTemplate()
        {
            // Loads the paired markup into this instance when it is constructed.
            InitializeComponent();
        }
    }
}
