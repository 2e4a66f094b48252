/*
 * Code-behind for an axis settings view; it only builds its XAML-defined content when constructed.
 */
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.View {
	public partial class AxisSettingsControl : UserControl {

		//***************************************************************************

		public AxisSettingsControl() {
			InitializeComponent();
		}
	}
}
