using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using Raven.Client.Documents.Session;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// A measurement document of a project (the measurements one file or download brought) as a
    /// node of the project tree: its measurements grouped in CategoryMisure, and the sources that
    /// apply to them.
    /// </summary>
    public partial class NsDocument : TreeViewElementBase
    {
        private bool? _isSelected = false;

        /// <summary>
        /// The stored document of project; its measurements are misure when given, otherwise one
        /// per stored measure. Its sources are sorgenti when given, otherwise the project's.
        /// </summary>
        public NsDocument(Document document, NsProject project, List<NsSorgente> sorgenti = null, List<Misura> misure = null)
        {
            Internal = document;
            Id = document.Id;
            Name = document.Name;
            MeasureType = document.MeasureType;
            Parent = project;
            Sorgenti = sorgenti ?? document.Sorgenti.Select(s => new NsSorgente(s, project, false)).ToList();
            CategoryMisure = new NsCategoryMisure { Parent = this, Id = document.Id + "/", Name = document.Name };
            foreach (var misura in misure ?? document.Misure.Select(NuovaMisura).ToList())
                CategoryMisure.Add(misura);
        }

        /// <summary>The document as it is stored.</summary>
        public Document Internal { get; }

        public MeasureType MeasureType { get; set; }

        /// <summary>What an equipment measurement is for (emission, immission, reverberation...).</summary>
        public TypeForEquipment MeasureTypeForEquipment { get; set; }

        public string MeasureTypeForEquipmentLabel => MeasureTypeForEquipment.ToString();

        /// <summary>Name of the source position the instrument recorded.</summary>
        public string SourcePositionRead => Internal.SourcePositionRead;

        /// <summary>The instant chosen in the document's levels (MinValue: none).</summary>
        public DateTime TimestampMax { get; set; } = DateTime.MinValue;

        public NsCategoryMisure CategoryMisure { get; }

        /// <summary>Every measurement of the document.</summary>
        public List<Misura> Misure => CategoryMisure.Sections.SelectMany(s => s.Misure).ToList();

        /// <summary>The file or cloud session the measurements came from.</summary>
        public string File => Internal.File;

        public string OriginalPath => Internal.OriginalPath;

        public DateTime RecordTime => Internal.RecordTime;

        public string Notes => Internal.Notes;

        /// <summary>The cloud workspace the measurements were downloaded from (empty for a local file).</summary>
        public string Workspace => Internal.Misure.Select(m => m.CloudWorkspace).FirstOrDefault(w => !string.IsNullOrEmpty(w)) ?? string.Empty;

        /// <summary>From the first to the last sample of the document's measurements (the record time when it has none).</summary>
        public IntervalloDateTime Intervallo => Misure.Count == 0
            ? new IntervalloDateTime(RecordTime, RecordTime)
            : new IntervalloDateTime(Misure.Min(m => m.FirstTimeStamp), Misure.Max(m => m.LastTimeStamp));

        /// <summary>The metadata of each measurement, one block each.</summary>
        public string MetadataString => string.Join(Environment.NewLine + Environment.NewLine, Misure.Select(m => m.MetadataString));

        /// <summary>The instruments of the measuring system the project's current report (else its first) names.</summary>
        public IEnumerable<StrumentoMisurazione> Strumenti
        {
            get
            {
                var sistema = Project?.Reports.OrderByDescending(r => r.IsCurrentReport).FirstOrDefault()?.Internal.Config.SistemaDiMisura;
                return Configurator.Instance.SistemiDiMisura.FirstOrDefault(s => s.Name == sistema)?.StrumentiMisurazione ?? new List<StrumentoMisurazione>();
            }
        }

        /// <summary>Serial number of the sound level meter among the instruments (empty when none).</summary>
        public string FonoSN => Strumenti.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.SoundLevelMeter)?.SerialNumber ?? string.Empty;

        /// <summary>Measurements added to the document whose samples are not stored yet.</summary>
        public List<Misura> NuoveMisure { get; } = new List<Misura>();

        public List<NsSorgente> Sorgenti { get; set; }

        /// <summary>The tonal components last found on the whole measurement.</summary>
        public Interfaces.ComponentiTonali Tonali { get => Internal.Tonali; set => Internal.Tonali = value; }

        /// <summary>The statistical analyses saved on the document.</summary>
        public List<AnalisiStatistica> Analisi => Internal.Analisi;

        public void AddSorgente(IEnumerable<Sorgente> sorgenti)
        {
            foreach (var sorgente in sorgenti)
                Sorgenti.Add(new NsSorgente(sorgente, Project, false));
        }

        public void RemoveSorgente(string id) => Sorgenti.RemoveAll(s => s.Sorgente?.Id == id);

        /// <summary>Ticked (true), not ticked (false) or partly ticked (null) in a selection list.</summary>
        public bool? IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); } }

        public void Select(bool? value) => IsSelected = value;

        private Misura NuovaMisura(MeasureDoc md)
        {
            var tipo = md is OctaveMeasureDoc omd ? (omd.Third ? TreeViewItemType.ThirdOctave : TreeViewItemType.Octave) : TreeViewItemType.Measure;
            return new Misura(md, md.measureId, CategoryMisure, md.Id, itemType: tipo);
        }

        /// <summary>The document as it is stored, with the measures it holds now.</summary>
        public Document GetDbDocument()
        {
            Internal.Name = Name;
            Internal.MeasureType = MeasureType;
            Internal.Misure = Misure.Select(m => m.Metadata).ToList();
            Internal.Sorgenti = Sorgenti.Select(s => s.Sorgente).ToList();
            foreach (var md in Internal.Misure)
                md.Document = Internal;
            return Internal;
        }

        /// <summary>Writes the samples of the measurements added since the last save, one series per measure.</summary>
        public void StoreNuoveMisure()
        {
            if (NuoveMisure.Count == 0)
                return;
            Internal.Id ??= Id;
            using var session = TimeSerie.OpenSession();
            session.Store(GetDbDocument());
            foreach (var misura in NuoveMisure)
            {
                var serie = session.TimeSeriesFor(Internal.Id, misura.Metadata.measureId ?? misura.Id);
                foreach (var entry in TimeSerie.TimeSeriesByTimeHistory(misura.MainTimeHistory))
                    serie.Append(entry.Timestamp, entry.Values);
            }
            TimeSerie.SaveChanges(session);
            NuoveMisure.Clear();
        }

        /// <summary>
        /// Takes the section's measurements out of the document and off the building's slots, and
        /// stores the document in session, or deletes it when nothing is left; true when the
        /// document is left empty.
        /// </summary>
        public bool RemoveMeasurmentsFromSection(NamedSection section, IDocumentSession session)
        {
            CategoryMisure.Remove(section);
            section.Misure.ForEach(m => Project?.Building?.RemoveMisura(m.Metadata));
            bool vuoto = !Misure.Any();
            if (vuoto)
                session.Delete(session.Load<Document>(Internal.Id));
            else
                session.Store(GetDbDocument());
            Status = ModifyStatus.Modified;
            return vuoto;
        }

        /// <summary>The document of project that holds the measurement misuraId, or null.</summary>
        public static NsDocument FromMeasurmentRef(NsProject project, string misuraId) =>
            project?.NsDocs.FirstOrDefault(d => d.Misure.Any(m => m.Id == misuraId));

        /// <summary>The time constants the octave measurements offer (FAST, SLOW, equivalent), in that order.</summary>
        public static IEnumerable<Integrazioni> GetIntegrazioniDisponibili(IEnumerable<Misura> misure)
        {
            var parametri = misure.Select(m => (m.Parameter ?? m.Metadata?.parameter ?? string.Empty).ToUpperInvariant()).ToList();
            if (parametri.Any(p => p.Contains("FMAX") || p.Contains("FAST")))
                yield return new Integrazioni { Integrazione = "FAST" };
            if (parametri.Any(p => p.Contains("SMAX") || p.Contains("SLOW")))
                yield return new Integrazioni { Integrazione = "SLOW" };
            if (parametri.Any(p => p.Contains("EQ")))
                yield return new Integrazioni { Integrazione = "EQ" };
        }

        /// <summary>The forms the equipment levels can be given in: as measured, normalised, standardised.</summary>
        public static IEnumerable<Correzioni> GetCorrezioniDisponibili() =>
            new[] { "NOCORR", "NORM", "STD" }.Select(c => new Correzioni { Correzione = c });

        public override TreeViewElementBase FindElementById(string id) =>
            Id == id ? this : CategoryMisure.FindElementById(id);

        public override void SetUnmodified()
        {
            CategoryMisure.SetUnmodified();
            Status = ModifyStatus.None;
        }

        /// <summary>The files the document's session brought (a reverberation table, recordings…).</summary>
        public List<SoundSessionAttachment> Attachments => Internal.Attachments;
    }
}
