/*
 * Contract for reviewing isolation between a source and a receiver Room of an Apartment against a
 * named standard, with an expanded uncertainty and notes. Value, reference, difference and
 * pass/fail are kept per index in IndexEnum-keyed dictionaries. A single selected IndexDescription
 * sits beside them with its own value, reference, difference and compliance.
 */
using System.Collections.Generic;
using MiriLia.NsUtility;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IBuildingReview {
		public Room Receiver { get; set; }

		public Room Source { get; set; }

		public Apartment Unit { get; set; }

		public string Standard { get; set; }

		public List<IndexDescription> Indexes { get; set; }

		public Dictionary<IndexEnum, double> IndexValues { get; set; }
		
		/// <summary>
		/// References, differences and compliances are nullable, so an index can have a value but
		/// no reference or verdict.
		/// </summary>
		public Dictionary<IndexEnum, double?> IndexReferences { get; set; }

		public Dictionary<IndexEnum, double?> Differences { get; set; }
		
		public Dictionary<IndexEnum, PassFailEnum?> Compliances { get; set; }

		public double ExpandedUncertainity { get; set; }
		
		public string Notes { get; set; }

		public int TipoAdattamento { get; }
		
		public IndexDescription IndexSelected { get; set; }

		public string Normativa { get; set; }
		

		public string RiferimentoNormativo { get; set; }
		
		public double IndexValue { get; set; }

		public double? IndexReference { get; set; }

		public double? Difference { get; set; }

		public PassFailEnum? Compliance { get; set; }
		

		public IBuildingReport BuildingReview { get; set; }

		public string Type { get; }

		public void InitIndexes();
	}
}
