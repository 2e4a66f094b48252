// Stands in for Telerik UI for WPF: the grid view control.
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class RadGridView : GridViewDataControl { }
}
