/*
 * Exposes a read-only Configurator instance and, in a second namespace, enumerates save-file name
 * types.
 */
namespace MiriLia.NsModules
{
    public interface IConfiguratorWrapper
    {
        Configurator Instance { get; }
    }
}

namespace MiriLia.NsModules.Configurazione
{
    /// <summary>
    /// Members have no explicit values, so they number from zero in declaration order; inserting
    /// one shifts every later value.
    /// </summary>
    public enum SaveFileNameType
    {
        ReportTemplate,
        ReportFile,
        ExcelFile,
        PdfFile,
        JsonFile,
        BuildingMap,
        IsolationPdfReport,
        IsolationDocxReport,
        ReportFileHtml,
        ReportFileStd,
        ReportTemplateStd,
        Instrument,
        ImportCsvFile,
        BugTracking,
        Dl5,
        ImportMeasCSV,
        SaveBuildingMap,
        ReverberationExcel,
        ReportPdf,
        ReportWord,
    }
}
