/*
 * Plain data holder for a point shown on a chart, read by VisualizedPointToText.
 */
using System;

namespace MiriLia.NsModules.Model
{
	public  class VisualizedPoint
	{
		public DateTime X { get; set; }
		public double Y { get; set; }
		public long index { get; set; }
		public bool IsMarker { get; set; }
		public NsSorgente Marker { get; set; }
		public double? X2 { get; set; }

		/// <summary>
		/// The interval properties start as new instances, so VisualizedPointToText can read
		/// SampledEdge.Id without a null check.
		/// </summary>
		public MiriLia.NsUtility.IntervalloDateTime MarkerEdge { get; set; } = new MiriLia.NsUtility.IntervalloDateTime();



		public MiriLia.NsUtility.IntervalloDateTime SampledEdge { get; set; } = new MiriLia.NsUtility.IntervalloDateTime();
		public MiriLia.NsUtility.Intervallo<double> SampledValues { get; set; } = new MiriLia.NsUtility.Intervallo<double>();
	}
}
