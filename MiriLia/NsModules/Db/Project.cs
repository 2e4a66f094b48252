using MiriLia.NsModules.NsIsolation;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Db;

/// <summary>
/// A project as stored: its description, settings, building and reports; its measurement
/// documents are stored on their own and listed here by id.
/// </summary>
public class Project
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Descrizione { get; set; }
    public DateTime DataCreazione { get; set; }
    public DateTime DataUltimaModifica { get; set; }
    /// <summary>Id of the project this one was made from, or null.</summary>
    public string ParentProject { get; set; }
    public Modules Module { get; set; }
    public ProjectConfig Config { get; set; }
    public Building Building { get; set; }
    public List<Report> Reports { get; set; } = new();
    public List<Sorgente> Sorgenti { get; set; } = new();
    public List<string> Documents { get; set; } = new();
    /// <summary>The measurement documents, saved and loaded with the project.</summary>
    [JsonIgnore]
    public List<Document> Documenti { get; set; } = new();
}

/// <summary>A measurement document of a project: the measurements one file or download brought.</summary>
public class Document
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string ProjectId { get; set; }
    public string File { get; set; }
    public string OriginalPath { get; set; }
    public DateTime RecordTime { get; set; }
    public string Notes { get; set; }
    public MiriLia.NsUtility.MeasureType MeasureType { get; set; }
    /// <summary>Name of the source position the measurements were taken at, as the instrument recorded it.</summary>
    public string SourcePositionRead { get; set; }
    public List<MeasureDoc> Misure { get; set; } = new();
    /// <summary>The masks drawn on the document's measurements.</summary>
    public List<Sorgente> Sorgenti { get; set; } = new();
    /// <summary>The tonal components last found on the whole measurement (those of a source stay on the source).</summary>
    public MiriLia.NsModules.Interfaces.ComponentiTonali Tonali { get; set; }
    /// <summary>The statistical analyses run on the document's measurements, saved with it.</summary>
    public List<AnalisiStatistica> Analisi { get; set; } = new();
    /// <summary>How the impulses of the document are drawn.</summary>
    public ImpostazioniImpulsi Impulsi { get; set; } = new();
    /// <summary>The files the session brought (their bytes are read with TimeSerie.GetAttachment).</summary>
    public List<SoundSessionAttachment> Attachments { get; set; } = new();
}

/// <summary>How the impulses of a document are drawn: their colour (ARGB).</summary>
public class ImpostazioniImpulsi
{
    public int Color { get; set; }
}

/// <summary>A report of a project with its settings.</summary>
public class Report
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; }
    public DateTime CreationTime { get; set; }
    public ReportConfig Config { get; set; } = new();
}

/// <summary>What a report states about the survey: client, responsible, conditions, template.</summary>
public class ReportConfig
{
    public string Cliente { get; set; }
    public string IndirizzoCliente { get; set; }
    public string Località { get; set; }
    public string Responsabile { get; set; }
    public string IndirizzoResponsabile { get; set; }
    public string ContattiResponsabile { get; set; }
    public string CertificatoResponsabile { get; set; }
    public string Sperimentatore { get; set; }
    public string Note { get; set; }
    public string SistemaDiMisura { get; set; }
    public DateTime MeasurementsDate { get; set; }
    public double TemperaturaAmbiente { get; set; }
    public double UmiditàRelativa { get; set; }
    public double PressioneAtmosferica { get; set; }
    /// <summary>The calibration of the measuring chain before and after the measurements.</summary>
    public MiriLia.NsModules.Legacy.RegolazioneSensibilitàAcustica RegolazioneSensibilitàAcustica { get; set; }
    public string DefaultTemplate { get; set; }
    public string DefaultTemplateStd { get; set; }
    public bool UseStandardTemplate { get; set; }
}

/// <summary>The settings of a project: reference standard and building class, percentiles, tonal method.</summary>
public class ProjectConfig
{
    public string NormativaDiRiferimentoName { get; set; }
    /// <summary>The reference standard of the settings with that name (null when there is none).</summary>
    [Newtonsoft.Json.JsonIgnore]
    public Normativa NormativaDiRiferimento => Configurator.Instance.MainSettings2.Normative.FirstOrDefault(n => n.Name == NormativaDiRiferimentoName);
    public MiriLia.NsUtility.ClasseTerritoriale ClasseTerritoriale { get; set; }
    public List<double> Percentili { get; set; } = new();
    public MiriLia.NsUtility.MetodoCalcoloTonale MetodoCalcoloTonale { get; set; }
    public MiriLia.NsUtility.PhonLevelNormative NormativaIsofoniche { get; set; }
    public bool NoCodeAsResidual { get; set; } = true;
    /// <summary>The axis ranges of the isolation program's plots.</summary>
    public MiriLia.NsModules.Model.AxisSettings AxisSettings { get; set; } = new();
}
