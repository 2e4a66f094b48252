// Stand-in for FastReport's FastReport.Export.Html.HTMLExport: writes the prepared report's texts as one HTML page.
using System.Net;

namespace FastReport.Export.Html;

public class HTMLExport : ExportBase
{
    public enum ExportType
    {
        Export
    }

    public ExportType ExportMode { get; set; }
    public bool Navigator { get; set; }
    public bool EmbedPictures { get; set; }
    public bool SinglePage { get; set; }
    public bool PageBreaks { get; set; }
    public bool EnableMargins { get; set; }

    /// <summary>
    /// This stub ignores every flag above; FastReport's HTML export applies them.
    /// </summary>
    internal override void Export(Report report, string fileName) =>
        File.WriteAllText(fileName, "<html><body>\n" +
            string.Concat(report.Texts.Select(t => "<p>" + WebUtility.HtmlEncode(t) + "</p>\n")) + "</body></html>\n");
}
