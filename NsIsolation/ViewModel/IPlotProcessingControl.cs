/*
 * Control contract to save and load a layout and return a plot id.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IPlotProcessingControl {

		public void SaveLayout();

		public void LoadLayout();

		public string GetPlotId();

	}
}
