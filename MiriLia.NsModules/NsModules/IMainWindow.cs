/*
 * Exposes a graph plotter, a main plot object and EnableFreccioni, which takes a tab object.
 */
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules
{
    public interface IMainWindow
    {
        IPlotter GraphPlotter { get; }

        object MainPlotObj { get; }

        void EnableFreccioni(object objTab);
    }
}
