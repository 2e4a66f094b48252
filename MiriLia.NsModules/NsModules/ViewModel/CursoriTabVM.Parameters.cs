using System.Collections.ObjectModel;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.ViewModel
{
    public partial class CursoriTabVM
    {
        /// <summary>Lists the cursors of the plot of vista.</summary>
        public void AggiornaCursori(NsVista vista)
        {
            var plot = vista?.Internal;
            if (plot == null)
                return;
            Cursori = new ObservableCollection<NsCursor>(
                plot.VerticalCursors.Select(c => new NsCursor(new CursorBase { Id = c.Key, Type = CursorType.V, PositionX = c.Value.X }, MainVM, false) { PositionXD = c.Value.X })
                .Concat(plot.HorizontalCursors.Select(c => new NsCursor(new CursorBase { Id = c.Key, Type = CursorType.Orizzontale, PositionY = c.Value.Y }, MainVM, false))));
        }

        /// <summary>The names of the parameters (series) hidden from the cursor values.</summary>
        public ObservableCollection<string> ParametriNascosti { get; } = new ObservableCollection<string>();

        /// <summary>Shows (show) or hides the values of misura under the cursors.</summary>
        public void ShowHideParameter(Misura misura, bool show) => ShowHideStatistic(misura.Name, show);

        /// <summary>Shows (show) or hides the values of the parameter (a statistic's curve) under the cursors.</summary>
        public void ShowHideStatistic(string parametro, bool show)
        {
            if (show)
                ParametriNascosti.Remove(parametro);
            else if (!ParametriNascosti.Contains(parametro))
                ParametriNascosti.Add(parametro);
        }
    }
}
