using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>The tonal components found for a source, in a window left open beside the sonogram.</summary>
    public partial class TonaliView : OkCancelWindow, ICloseableWindow
    {
        public TonaliView(MainWindowViewModel mainVM, List<SingolaTonale> tonali, Db.Sorgente sorgente)
        {
            InitializeComponent();
            Tonali = tonali;
            Sorgente = sorgente;
            DataContext = this;
            // Closed, it is no longer the colour map's open list, so the search can be run again.
            Closed += (s, e) =>
            {
                foreach (var plot in mainVM?.Plots.Values.Where(p => p.SpectralColorMapVM.TonaliWindow == this).ToList() ?? [])
                    plot.SpectralColorMapVM.TonaliWindow = null;
            };
        }

        public List<SingolaTonale> Tonali { get; }
        public Db.Sorgente Sorgente { get; }
    }
}
