using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The tonal components found for a source, in a window left open beside the sonogram. The one selected is shown
    /// on the spectrum (where its toolbar's ButtonConfermaTonale confirms it); OK confirms it for its time band.
    /// </summary>
    public partial class TonaliView : OkCancelWindow, ICloseableWindow
    {
        public TonaliView(MainWindowViewModel mainVM, List<SingolaTonale> tonali, Db.Sorgente sorgente)
        {
            InitializeComponent();
            Tonali = tonali;
            Sorgente = sorgente;
            _mainVM = mainVM;
            DataContext = this;
            OkCommand = new RelayCommand(_ =>
            {
                if (TonaleSelezionato != null && mainVM?.CurrentProject != null)
                {
                    TonaleSelezionato.Conferma(mainVM.CurrentProject.Config?.NormativaDiRiferimento?.FasceOrarie);
                    mainVM.CurrentProject.Status = NsUtility.ModifyStatus.Modified;
                }
            });
            // Closed, it is no longer the colour map's open list, so the search can be run again.
            Closed += (s, e) =>
            {
                foreach (var plot in mainVM?.Plots.Values.Where(p => p.SpectralColorMapVM.TonaliWindow == this).ToList() ?? [])
                    plot.SpectralColorMapVM.TonaliWindow = null;
            };
        }

        private readonly MainWindowViewModel _mainVM;
        private SingolaTonale _tonaleSelezionato;

        public List<SingolaTonale> Tonali { get; }

        public SingolaTonale TonaleSelezionato
        {
            get => _tonaleSelezionato;
            set
            {
                _tonaleSelezionato = value;
                if (value != null)
                    _mainVM?.Plot?.SpectralHistogramVM?.HilightTonale(value);
            }
        }
        public Db.Sorgente Sorgente { get; }
    }
}
