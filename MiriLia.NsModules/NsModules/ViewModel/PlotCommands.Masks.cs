using System.Linq;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.ViewModel
{
    public partial class PlotCommands
    {
        /// <summary>Draws the source as a mask on the plots of every view open (takes it off when it is no mask), redrawing them when aggiorna.</summary>
        public void MascheraViste(NsSorgente sorgente, bool aggiorna)
        {
            foreach (var plot in _mainVM.TabViste2.OfType<NsVista>().SelectMany(v => v.Plotters))
            {
                if (sorgente.Maschera)
                    plot.HilightTimeHistory(sorgente, false);
                else
                    plot.ClearHighlight(sorgente.Id, true);
                if (aggiorna)
                    plot.Refresh();
            }
        }
    }
}
