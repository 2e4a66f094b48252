using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules
{
    /// <summary>
    /// A noise source of an open project, in the project tree: the stored source (a copy of it when
    /// copia is true, so that changes don't reach the original) under its project.
    /// </summary>
    public partial class NsSorgente : TreeViewElementBase
    {
        public NsSorgente(Sorgente sorgente, NsProject project, bool copia)
        {
            Sorgente = copia ? new Sorgente(sorgente) : sorgente;
            Parent = project;
        }

        public Sorgente Sorgente { get; set; }

        public override string Id { get => Sorgente?.Id; set => Sorgente.Id = value; }

        /// <summary>Colour of the source's zones on the plots.</summary>
        public System.Drawing.Color Color { get => _color; set { _color = value; OnPropertyChanged(nameof(Color)); } }

        private System.Drawing.Color _color = System.Drawing.Color.Orange;

        public override string Name { get => Sorgente?.Name; set { Sorgente.Name = value; OnPropertyChanged(nameof(Name)); } }

        /// <summary>True for a mask: its intervals are left out of the analyses.</summary>
        public bool Maschera => Sorgente?.Maschera == true;

        public string Description { get => Sorgente?.Description; set { Sorgente.Description = value; OnPropertyChanged(nameof(Description)); } }

        /// <summary>The source's intervals with their levels on the measurement last given to SetLivelliIntervalli.</summary>
        public List<IntervalloSorgente> IntervalliConLivelli { get; set; } = [];

        /// <summary>Measures each interval of the source on the measurement's main time history (the events table).</summary>
        public void SetLivelliIntervalli(Misura misura) =>
            IntervalliConLivelli = Sorgente.Intervalli.OrderBy(i => i.Start).Select(i => new IntervalloSorgente(i, misura.MainTimeHistory)).ToList();

        /// <summary>The source's intervals, each wrapping the stored one.</summary>
        public List<IntervalloSorgente> Intervalli => Sorgente?.Intervalli.Select(i => new IntervalloSorgente(i)).ToList();

        /// <summary>Id of the source that covers a whole measurement (it has no stored source).</summary>
        public const string ID_INTERA_MISURA = "#CCCCCCC#";

        /// <summary>
        /// A source covering the whole measurement [first sample, last sample]: its one interval starts
        /// just before the first sample, since a source's interval holds the samples Start &lt; t &lt;= End.
        /// </summary>
        public static Sorgente GetSorgenteInteraMisura(IntervalloDateTime intervallo) =>
            new Sorgente { Id = ID_INTERA_MISURA, Name = ResourceDictionaries.Utility.LoadString("SorgenteInteraMisura"),
                Intervalli = [new IntervalloDateTime(intervallo) { Start = intervallo.Start.Ticks > 0 ? intervallo.Start.AddTicks(-1) : intervallo.Start }] };

        /// <summary>The whole-measurement source as a tree element, with no project.</summary>
        public static NsSorgente GetSorgenteInteraMisura2(IntervalloDateTime intervallo) => new(GetSorgenteInteraMisura(intervallo), null, false);

        public override TreeViewElementBase FindElementById(string id) => Id == id ? this : null;

        public override void SetUnmodified() => Status = ModifyStatus.Unmodified;
    }
}
