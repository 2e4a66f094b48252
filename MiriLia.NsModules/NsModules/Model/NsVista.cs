using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.Model
{
    /// <summary>An analysis window of a project opened on one of its measurements.</summary>
    public partial class NsVista : NsVistaBase
    {
        /// <summary>The unit of the levels the window shows.</summary>
        public Db.UnitàDiMisura UnitàDiMisura { get; set; }

        /// <summary>The measurements the window shows.</summary>
        public List<Misura> MisureAssociate { get; } = new List<Misura>();

        /// <summary>The first measurement the window shows, null when none.</summary>
        public Misura FirstMisuraAssociata => MisureAssociate.FirstOrDefault();

        /// <summary>The intervals of the masks drawn on the documents of the measurements the window shows.</summary>
        public List<NsUtility.IntervalloDateTime> IntervalliMaschereAssociate =>
            MisureAssociate.Select(m => m.Document).Where(d => d != null).Distinct()
                .SelectMany(d => d.Sorgenti.Where(s => s.Sorgente.Maschera)).SelectMany(s => s.Sorgente.Intervalli).ToList();

        /// <summary>The window's plot (its cursors), null until a ScottPlot plot is current.</summary>
        public View.ScottPlotBase Internal => CurrentPlot as View.ScottPlotBase;
    }
}
