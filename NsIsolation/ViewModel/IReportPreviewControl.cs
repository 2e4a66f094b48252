/*
 * Preview control contract exposing its report id, read-only.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IReportPreviewControl {

		#region Public and internal properties

		public string ReportId { get; }

        #endregion

    }
}
