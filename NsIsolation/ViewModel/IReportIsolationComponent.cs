/*
 * Node of a report tree, with an id, display text, child nodes in a Telerik
 * RadObservableCollection, an Apartment parent and a building report.
 */
using Telerik.Windows.Data;

using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IReportIsolationComponent {

        #region Public and internal properties

		public string Id { get; }

		public string Display { get; }
      
		public RadObservableCollection<IReportIsolationComponent> Items { get; }

		public Apartment Parent { get; }

		public IBuildingReport BuildingReport { get; }

        #endregion
	}
}
