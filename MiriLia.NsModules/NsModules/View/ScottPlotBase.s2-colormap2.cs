namespace MiriLia.NsModules.View
{
    public partial class ScottPlotBase
    {
        /// <summary>The OLE Automation date at X = 0 (the plot's X are dates less it), for the plots that follow its time axis.</summary>
        internal double OrigineX => _origineX;
    }
}
