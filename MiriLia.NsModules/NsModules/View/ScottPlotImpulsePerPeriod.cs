using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.View
{
    /// <summary>Bar chart of how many impulses (intervals of the impulse source) start in each period.</summary>
    public class ScottPlotImpulsePerPeriod
    {
        private readonly ScottPlot.WpfPlot _control;

        public ScottPlotImpulsePerPeriod(ScottPlot.WpfPlot control)
        {
            _control = control;
        }

        /// <summary>One bar per period of the given length from the first impulse, labelled with the period's start.</summary>
        public void PlotImpulsi(Sorgente impulsi, TimeSpan periodo)
        {
            _control.Plot.Clear();
            if (impulsi?.Intervalli.Count > 0 && periodo > TimeSpan.Zero)
            {
                var inizio = impulsi.Intervalli.Min(i => i.Start);
                var conteggi = impulsi.Intervalli.GroupBy(i => (i.Start - inizio).Ticks / periodo.Ticks).ToDictionary(g => g.Key, g => g.Count());
                var periodi = Enumerable.Range(0, (int)conteggi.Keys.Max() + 1).ToArray();
                _control.Plot.AddBar(periodi.Select(p => (double)conteggi.GetValueOrDefault(p)).ToArray());
                _control.Plot.XTicks(periodi.Select(p => (double)p).ToArray(), periodi.Select(p => (inizio + periodo * p).ToString("dd/MM HH:mm")).ToArray());
            }
            _control.Render();
        }
    }
}
