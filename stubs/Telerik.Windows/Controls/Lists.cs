// Stands in for Telerik UI for WPF: the list, combo box, tool bar and dock panel controls.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadComboBox : ComboBox { }

    public class RadListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride() => new RadListBoxItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadListBoxItem;
    }

    public class RadListBoxItem : ListBoxItem { }

    public class RadToolBar : ToolBar { }


    public class RadExpander : Expander { }
}
