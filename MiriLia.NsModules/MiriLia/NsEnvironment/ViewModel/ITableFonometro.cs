/*
 * Groups an Excel table held as raw bytes with a measurement interval and an NsDocument.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsEnvironment.ViewModel
{
    public interface ITableFonometro
    {
        byte[] ExcelTable { get; set; }

        IntervalloDateTime IntervalloMisurazione { get; set; }

        NsDocument Document { get; set; }
    }
}
