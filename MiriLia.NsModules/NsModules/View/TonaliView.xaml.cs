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
        }

        public List<SingolaTonale> Tonali { get; }
        public Db.Sorgente Sorgente { get; }
    }
}
