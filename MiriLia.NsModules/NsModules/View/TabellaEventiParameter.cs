using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    /// <summary>A table of the events screen exported for the report: the Excel file, its name, project and measured interval.</summary>
    public class TabellaEventiParameter
    {
        public byte[] ExcelBytes { get; set; }
        public string Name { get; set; }
        public NsProject Project { get; set; }
        public IntervalloDateTime IntervalloMisura { get; set; }
    }
}
