/*
 * Declares what a time-history plotter adds to IPlotter: highlighting intervals, toggling
 * quotation and time bands, and highlighting a generic interval.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Misurazioni;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel;

public interface IPlotterTimeHistory : IPlotter
{
    void HilightIntervallo(NsSorgente sorgente, string idIntervallo, TimeHistory runningLeq);
    void ShowQuotation(bool show);
    void ShowFasceOrarie(bool show, List<IntervalloDateTime> fasce, int numFasce);
    /// <summary>
    /// Color is fully qualified because both System.Drawing and System.Windows.Media are imported,
    /// and each of them defines a Color type.
    /// </summary>
    void HilightGenericIntervallo(IntervalloDateTime intervallo, System.Drawing.Color color,  bool show = true, bool clear = false);
}
