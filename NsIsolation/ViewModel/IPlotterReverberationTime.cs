/*
 * Time-history plotter that also draws a decay line from a Decadimento and SettoriDecadimento. It
 * can show a Schroeder curve and exposes the reverberation time, interval and decay line as
 * read-only values.
 */
using MiriLia.NsUtility;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IPlotterReverberationTime : IPlotterTimeHistory {
		
		/// <summary>
		/// Annotations and the table refresh are on by default; pass false to skip either one.
		/// </summary>
		public void DrawDecayLine(Decadimento decadimento, SettoriDecadimento dinamica, bool showAnnotations = true, bool refreshTable = true);

		public void ShowReverberation(bool show, TimeHistory schroeder);

		public double ReverberationTime { get; }

		public IntervalloDateTime ReverberationInterval { get; }

		public RettaDiDecadimento DecayLine { get; }

		public void ShowDifferentialTicks(bool differentialTicks);

		public void PosizionaEdges(double x0, double x1);
	   
	}
}
