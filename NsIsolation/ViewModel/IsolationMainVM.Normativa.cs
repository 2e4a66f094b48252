using System.Linq;
using System.Windows;
using MiriLia.NsModules.Interface;
using MiriLia.NsModules.NsIsolation.View;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public partial class IsolationMainVM
    {
        private RelayCommand _modificaRiferimentoNormativoCommand;

        /// <summary>
        /// Opens the standards editor on the reference standard given (a new one when none). OK
        /// stores it in the settings, where the building wizard offers it and the unit review and the
        /// reports take its limits.
        /// </summary>
        public RelayCommand ModificaRiferimentoNormativoCommand => _modificaRiferimentoNormativoCommand ??= new RelayCommand(obj =>
        {
            // The editor edits the standard in place: what it was is kept, to go back to on Cancel.
            string standardPrima = JsonConvert.SerializeObject(obj as StandardIndex);
            INormativaView view = new NormativaBuildingView(this, obj as StandardIndex);
            view.OkCommand = new RelayCommand(_ => Configurator.Instance.SetRiferimentoNormativoInsulation((StandardIndex)view.Normativa));
            var owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;
            bool? ok = view.ShowDialog(owner, this);
            if (ok != true && obj is StandardIndex standard)
                JsonConvert.PopulateObject(standardPrima, standard, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            if (ok == true && owner?.DataContext is BuildingSettingsVM wizard)
            {
                // the wizard it was opened from offers the stored standard at once, chosen (a read-only one of the same reference stays the one stored)
                wizard.RiferimentiNormativi = Configurator.Instance.MainSettings2.RiferimentiNormativiInsulation.ToList();
                wizard.RiferimentoNormativoSelected = Configurator.Instance.GetRiferimentoNormativoInsulation(((StandardIndex)view.Normativa).Reference);
            }
        });
    }
}
