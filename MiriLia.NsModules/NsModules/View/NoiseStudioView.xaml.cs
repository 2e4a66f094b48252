using System.Collections.Concurrent;
using System.Linq;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The cloud download dialog over NoiseStudioVM: the user picks a workspace, its sessions and
    /// measures (or uploads a .dl5 file) and gets the measurements downloaded.
    /// </summary>
    public partial class NoiseStudioView : ResourceDictionaries.View.OkCancelWindow
    {
        public NoiseStudioView(MainWindowViewModel mainVM) : this(mainVM, false, null)
        {
        }

        public NoiseStudioView(MainWindowViewModel mainVM, bool fromFile, INoiseStudioParent parent)
        {
            InitializeComponent();
            var vm = new NoiseStudioVM(mainVM, fromFile, parent)
            {
                // The span of the session to download, chosen in its preview (null when cancelled).
                GetDownloadFilter = v => { var anteprima = new PreviewMisuraView(v, v.SelectedSession); return anteprima.ShowDialog(this) == true ? anteprima.ViewModel.Filter : null; },
                BrowseForDl5 = dir => ResourceDictionaries.Utility.GetOpenPath(dir, "dl5").FirstOrDefault()
            };
            // The download shows its progress: its span as the bar's whole, each chunk moving it on.
            vm.ProgressBar = (titolo, etichetta, testo, totale) => Dispatcher.Invoke(() =>
            {
                Avanzamento.Maximum = totale;
                Avanzamento.Value = 0;
                TestoAvanzamento.Text = titolo + " " + etichetta + " " + testo;
            });
            vm.ProgressTick = (passo, testo) => { Avanzamento.Value += passo; TestoAvanzamento.Text = testo; };
            vm.ProgressEnd = () => { Avanzamento.Value = Avanzamento.Maximum; TestoAvanzamento.Text = string.Empty; };
            DataContext = vm;
            OkCommand = new RelayCommand(p => { if (vm.FromFile) vm.UploadAndDownloadDl5(); });
        }

        public NoiseStudioVM ViewModel => (NoiseStudioVM)DataContext;

        /// <summary>The measurements downloaded, by id.</summary>
        public ConcurrentDictionary<string, Dl5> Misurazioni => ViewModel.Misurazioni;
    }
}
