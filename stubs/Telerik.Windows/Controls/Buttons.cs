// Stands in for Telerik UI for WPF: the button controls, plain WPF buttons under the Telerik names.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class RadPathButton : RadButton { }

    public class RadToggleButton : ToggleButton { }

    public class RadToggleSwitchButton : RadToggleButton { }

}
