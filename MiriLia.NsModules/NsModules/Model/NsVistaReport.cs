/*
 * A view whose type is set to ReportBasic on construction.
 */
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    public class NsVistaReport : NsVistaBase
    {
        public NsVistaReport()
        {
            VistaType = TreeViewItemType.ReportBasic;
        }
    }
}
