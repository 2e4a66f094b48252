/*
 * A Telerik menu item whose content comes from its companion XAML markup.
 */
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsEnvironment.ResourceDictionaries;

public partial class MenuOperazioniStatisticheTemplate : RadMenuItem
{
    public MenuOperazioniStatisticheTemplate()
    {
        // Without this call the XAML markup is never applied to this item.
        InitializeComponent();
    }
}
