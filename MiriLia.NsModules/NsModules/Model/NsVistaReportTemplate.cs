/*
 * A view whose type is set to ReportTemplate on construction; it adds nothing else.
 */
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Model
{
    public class NsVistaReportTemplate : NsVistaBase
    {
        public NsVistaReportTemplate()
        {
            VistaType = TreeViewItemType.ReportTemplate;
        }
    }
}
