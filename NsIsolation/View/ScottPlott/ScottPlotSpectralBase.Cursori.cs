namespace MiriLia.NsModules.NsIsolation.View.ScottPlott;

using MiriLia.NsModules.NsIsolation.ViewModel;

public abstract partial class ScottPlotSpectralBase
{
    /// <summary>
    /// Puts a new draggable vertical cursor at the log10 frequency x; returns its key and its name
    /// ((-1, "") when x is not a position). The plots that override it register the cursor in the
    /// cursor tab of vm.
    /// </summary>
    protected virtual (int, string) AddVerticalCursor(IsolationMainVM vm, double x)
    {
        if (double.IsNaN(x))
            return (-1, string.Empty);
        int key = ViewVerticalCursor(true, -1, x);
        return (key, GetCursorName(key));
    }
}
