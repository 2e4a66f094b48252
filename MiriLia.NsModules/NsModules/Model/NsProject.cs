using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// A project open in a program: its stored settings and building, its measurement documents
    /// (the root of the project tree), its sources and its reports.
    /// </summary>
    public partial class NsProject : TreeViewElementBase, IComparable
    {
        public NsProject() { }

        /// <summary>The stored project with its documents, sources and reports.</summary>
        public NsProject(Project project)
        {
            Id = project.Id;
            Name = project.Name;
            Descrizione = project.Descrizione;
            DataCreazione = project.DataCreazione;
            DataUltimaModifica = project.DataUltimaModifica;
            Module = project.Module;
            Config = project.Config;
            Building = project.Building;
            Sorgenti = project.Sorgenti.Select(s => new NsSorgente(s, this, false)).ToList();
            Reports = project.Reports.Select(r => new NsReport(r, this, null)).ToList();
            NsDocs = project.Documenti.Select(d => new NsDocument(d, this)).ToList();
        }

        /// <summary>Projects sort by name, the numbers in it by their value (as the building wizard's default names need).</summary>
        public int CompareTo(object obj) => ConfrontoNomi.Confronta(Name, (obj as NsProject)?.Name);

        /// <summary>Id given to a project that is not stored yet.</summary>
        public string TempId { get; set; }
        public string Descrizione { get; set; }
        /// <summary>The analysis window of the project opened last.</summary>
        [JsonIgnore]
        public NsVista CurrentVista { get; set; }
        public DateTime DataCreazione { get; set; }
        public DateTime DataUltimaModifica { get; set; }
        /// <summary>The project this one was made from, or null.</summary>
        [JsonIgnore]
        public NsProject ParentProject { get; set; }
        public Db.Modules Module { get; set; }
        public ProjectConfig Config { get; set; } = new ProjectConfig();
        public Building Building { get; set; }
        public List<NsReport> Reports { get; set; } = new List<NsReport>();
        public List<NsSorgente> Sorgenti { get; set; } = new List<NsSorgente>();
        public List<NsDocument> NsDocs { get; set; } = new List<NsDocument>();

        /// <summary>The measurements of every document, those that filter keeps when given.</summary>
        public List<Misura> GetAllMisure(Func<Misura, bool> filter = null) =>
            NsDocs.SelectMany(d => d.Misure).Where(m => filter == null || filter(m)).ToList();

        /// <summary>When the first of the project's measurements was recorded; now when it has none.</summary>
        public DateTime GetDateOfFirstMeasurment() =>
            NsDocs.Select(d => d.Internal.RecordTime).DefaultIfEmpty(DateTime.Now).Min();

        public void AddDocuments(IEnumerable<NsDocument> documents)
        {
            foreach (var document in documents)
            {
                document.Parent = this;
                NsDocs.Add(document);
            }
            Status = ModifyStatus.Modified;
        }

        /// <summary>Stores each session (by its name; the dictionary is keyed by session id) as a document of the project and adds it.</summary>
        public void AddDocuments(ConcurrentDictionary<string, Dl5> sessions) =>
            AddDocuments(sessions.Select(s => new NsDocument(TimeSerie.LoadDl5(Id, s.Value.name, s.Value), this)).ToList());

        /// <summary>
        /// The project as it is stored, with its documents; the samples of the measurements added
        /// since the last save are written to their series first.
        /// </summary>
        public Project GetDbProject()
        {
            foreach (var document in NsDocs)
                document.StoreNuoveMisure();
            return new Project
            {
                Id = Id,
                Name = Name,
                Descrizione = Descrizione,
                DataCreazione = DataCreazione,
                DataUltimaModifica = DataUltimaModifica,
                ParentProject = ParentProject?.Id,
                Module = Module,
                Config = Config,
                Building = Building,
                Reports = Reports.Select(r => r.Internal).ToList(),
                Sorgenti = Sorgenti.Select(s => s.Sorgente).ToList(),
                Documenti = NsDocs.Select(d => d.GetDbDocument()).ToList(),
            };
        }

        public override TreeViewElementBase FindElementById(string id) =>
            Id == id ? this : FindElementById(id, NsDocs.Cast<TreeViewElementBase>().ToList());

        public override void SetUnmodified()
        {
            foreach (var document in NsDocs)
                document.SetUnmodified();
            Status = ModifyStatus.None;
        }
    }
}
