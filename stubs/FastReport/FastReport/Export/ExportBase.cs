// Stand-in for FastReport's FastReport.Export.ExportBase: writes a prepared report to a file.
namespace FastReport.Export;

public abstract class ExportBase
{
    internal abstract void Export(Report report, string fileName);
}
