using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The Operations menu's automatic search of a source (ConfRicercaSorgentiAutoVM with its band thresholds) and tonal components.</summary>
    public partial class MainWindowViewModel
    {
        private RelayCommand _ricercaSorgentiAutoCommand;

        /// <summary>
        /// A source found in the selected measurement by the thresholds of its settings (on the level, or per band of a
        /// spectrum), added to the project; when none is found the user is told.
        /// </summary>
        public RelayCommand RicercaSorgentiAutoCommand => _ricercaSorgentiAutoCommand ??= new RelayCommand(_ =>
        {
            var misura = MisuraSelected;
            if (misura.MainTimeHistory == null || misura.MainTimeHistory.Count == 0)
                misura.LoadTimeHistory();
            var parametri = new SourceParameters
            {
                SorgenteName = $"{misura.Name} {CurrentProject.Sorgenti.Count + 1}",
                MisuraPrincipale = misura.Metadata?.parameter ?? misura.Name,
                MisuraPrincipaleCaricata = misura.MainTimeHistory
            };
            var vm = new ConfRicercaSorgentiAutoVM(this, parametri, (misura.Metadata as OctaveMeasureDoc)?.bands ?? []);
            if (new OkCancelWindow { Content = new ConfRicercaSorgentiAutoControl(), DataContext = vm }.ShowDialog(Application.Current.MainWindow, this) != true)
                return;
            var sorgente = vm.Cerca(misura.Document?.Id);
            if (sorgente?.Intervalli.Count > 0)
                AggiungiSorgente(sorgente);
            else
                ShowInfo(ResourceDictionaries.Utility.LoadString("NessunaSorgenteTrovata"));
        }, _ => CurrentProject != null && MisuraSelected != null);

        private RelayCommand _tonaliCommand;

        /// <summary>
        /// The tonal components of the active view's spectrum (its SpectralColorMapVM; none when the view shows no spectrum); with Shift or Ctrl held the
        /// method is chosen first, in a list over SelectToneModeVM (cancelled: the method stays). The search's dialogs
        /// are those the colour map control gives it (the same, when that control has not been shown).
        /// </summary>
        public RelayCommand TonaliCommand => _tonaliCommand ??= new RelayCommand(p =>
        {
            var colorMap = Plot.SpectralColorMapVM;
            colorMap.RicercaTonaliAction ??= (filtri, minimi, mainVM, sorgenteId) =>
            {
                if (!filtri && !minimi)
                    return null;
                var view = new ConfRicercaTonaliView(mainVM, filtri, minimi, sorgenteId);
                return view.ShowDialog(Application.Current.MainWindow, this) == true ? view.ViewModel : null;
            };
            colorMap.VisualizzaTonaliFunc ??= (tonali, sorgente) =>
            {
                var view = new TonaliView(this, tonali, sorgente);
                view.Show(Application.Current.MainWindow);
                return view;
            };
            colorMap.RicercaTonaliIso1996_2_2017VMAction ??= (mainVM, pars) =>
            {
                var view = new MiriLia.NsEnvironment.View.ConfRicercaTonaliIso1996_2_2017View(pars, mainVM);
                return view.ShowDialog(Application.Current.MainWindow, this) == true ? view.ViewModel : null;
            };
            colorMap.SelectMetodoCalcoloTonaleFunc ??= metodo =>
            {
                var vm = new SelectToneModeVM(metodo, this);
                var lista = new System.Windows.Controls.ListBox { ItemsSource = vm.ToneModes };
                lista.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, nameof(SelectToneModeVM.ModalitàSelected));
                return new OkCancelWindow { Content = lista, DataContext = vm }.ShowDialog(Application.Current.MainWindow, this) == true ? vm.ModalitàSelected : metodo;
            };
            colorMap.VisualizzaTonaliCommand.Execute(p);
        }, p => VistaAttiva?.FirstMisuraAssociata?.Metadata is OctaveMeasureDoc && Plot?.SpectralColorMapVM.VisualizzaTonaliCommand.CanExecute(p) == true);
    }
}
