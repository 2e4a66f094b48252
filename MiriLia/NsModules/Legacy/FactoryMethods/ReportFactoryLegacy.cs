namespace MiriLia.NsModules.Legacy.FactoryMethods
{
    /// <summary>
    /// Base of the report factories: holds the template whose fields fill the document.
    /// </summary>
    public abstract class ReportFactoryLegacy
    {
        protected ReportTemplate Template { get; set; }
    }
}
