/*
 * Code-behind for a plain map settings view; it only builds its XAML-defined content when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View {
	public partial class BuildingSettingsPlainMapControl : UserControl {
		//***************************************************************************

		public BuildingSettingsPlainMapControl() {
			InitializeComponent();
		}

	}

}
