using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The commands of the results panel on the statistical analyses: their plots and the probability between the cursors.</summary>
    public class AnalisiCommands : ViewModelBase
    {
        private readonly MainWindowViewModel _mainVM;
        private List<KeyValuePair<string, double>> _probabilitàTraCursori = new List<KeyValuePair<string, double>>();

        public AnalisiCommands(MainWindowViewModel mainVM)
        {
            _mainVM = mainVM;
        }

        /// <summary>Per distribution shown, the probability (%) of the levels between the vertical cursors of its plot.</summary>
        public List<KeyValuePair<string, double>> ProbabilitàTraCursori
        {
            get => _probabilitàTraCursori;
            set { _probabilitàTraCursori = value; OnPropertyChanged(nameof(ProbabilitàTraCursori)); }
        }

        /// <summary>Draws the results on the statistics plot of the active tab and lists them in the results panel.</summary>
        public void PlotTabstatistiche(List<AnalisiStatisticaResult> risultati)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_mainVM.TagTabAttiva is not ScottPlotStatistic plot)
                    return;
                foreach (var risultato in risultati)
                    plot.Statistica(risultato, _mainVM);
                _mainVM.TabRisultati.ViewTabStatistiche(plot);
                DensitàProbabilità(risultati, plot.CursorAnalisi?.Cursors ?? new List<CursorStatistic>());
            });
        }

        /// <summary>
        /// The probability of the levels between the two outermost vertical cursors (placed where the active plot
        /// shows them), for each probability density among the results (through the statistics engine).
        /// </summary>
        public void DensitàProbabilità(List<AnalisiStatisticaResult> risultati, List<CursorStatistic> cursori)
        {
            if (_mainVM.TagTabAttiva is ScottPlotBase plot)
                foreach (var c in cursori.Where(c => c.Type == CursorType.V && plot.VerticalCursors.ContainsKey(c.Id)))
                    c.PositionX = plot.VerticalCursors[c.Id].X;
            var posizioni = cursori.Where(c => c.Type == CursorType.V && c.PositionX is double).Select(c => (double)c.PositionX).ToList();
            if (posizioni.Count < 2)
            {
                ProbabilitàTraCursori = new List<KeyValuePair<string, double>>();
                return;
            }
            var range = new Intervallo<double> { Start = posizioni.Min(), End = posizioni.Max() };
            ProbabilitàTraCursori = risultati
                .Where(r => r.Type == StatisticType.DensitàDiProbabilità || r.Type == StatisticType.DistribuzioneProbabilità || r.Type == StatisticType.ProbabilityDensityFunction)
                .Select(r => new KeyValuePair<string, double>(r.Name, Analisi.AnalisiStatistiche.DensitàProbabilità(r, range)))
                .ToList();
        }
    }
}
