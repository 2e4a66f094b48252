using System.Windows;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    public partial class ReportPropertiesView
    {
        private void NuovoSistema_Click(object sender, RoutedEventArgs e) => ModificaSistema(false);

        private void ModificaSistema_Click(object sender, RoutedEventArgs e) => ModificaSistema(true);

        /// <summary>
        /// The measuring system chosen (or a new one) in its editor (ConfStrumentazioneVM); OK stores it among the
        /// systems of the settings, in place of the one edited, and chooses it for the report.
        /// </summary>
        private void ModificaSistema(bool modifica)
        {
            var proprietà = (ReportPropertiesVM)DataContext;
            var vecchio = modifica ? proprietà.SistemaDiMisura : null;
            var vm = new ConfStrumentazioneVM(proprietà.MainVM, vecchio);
            if (new OkCancelWindow { Title = "Measuring system", Content = new ConfStrumentazioneControl(), DataContext = vm }.ShowDialog(this, proprietà.MainVM) != true)
                return;
            var sistemi = Configurator.Instance.SistemiDiMisura;
            var indice = sistemi.IndexOf(vecchio);
            if (indice >= 0)
                sistemi[indice] = vm.Sistema;
            else
                sistemi.Add(vm.Sistema);
            Configurator.Instance.Save();
            proprietà.SistemiDiMisurazione = sistemi.ToList();
            proprietà.SistemaDiMisura = vm.Sistema;
        }
    }
}
