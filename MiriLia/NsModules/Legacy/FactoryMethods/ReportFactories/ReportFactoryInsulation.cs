/*
 * Abstract report factory base that creates one insulation report template when constructed, for
 * subclasses to use.
 */
using MiriLia.NsModules.Legacy;
using Microsoft.Office.Interop.Word;
using SolvoDor;
using System.Windows;

namespace MiriLia.NsModules.Legacy.FactoryMethods.ReportFactories
{
    public abstract class ReportFactoryInsulation : ReportFactoryLegacy
    {
        protected ReportTemplateInsulation TemplateDate;

        protected ReportFactoryInsulation()
        {
            // Template and TemplateDate share one instance, so changes made through the typed
            // field show through Template.
            Template = TemplateDate = new ReportTemplateInsulation();
        }
    }
}
