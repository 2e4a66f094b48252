using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The application settings: the environmental standards (the one selected is ElementoSelected, with its classes)
    /// with their time bands, edited as copies; OK stores them in the user's settings, Cancel leaves them.
    /// </summary>
    public class AppSettingsVM : CrudElementBase<Normativa>, IAppSettingsVM
    {
        private RelayCommand _okCommand;

        public AppSettingsVM(MainVMBase mainVM)
        {
            MainVM = mainVM;
            Internal = new AppSettingsBaseVM();
            // Copies: the standards Configurator holds change only on OK.
            Elementi = new RadObservableCollection<Normativa>(Configurator.Instance.MainSettings2.Normative.Copy());
            AggiungiElementFunc = (normative, readOnly) => new Normativa { Name = ResourceDictionaries.Utility.LoadString("NuovaNormativa") + " " + (normative.Count + 1) };
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ElementoSelected")
                    SelectionChanged();
            };
        }

        public AppSettingsBaseVM Internal { get; set; }

        public MainVMBase MainVM { get; set; }

        public override string Title => ResourceDictionaries.Utility.LoadString("AppSettingsTitle");

        public override string BindingListLabel => ResourceDictionaries.Utility.LoadString("NormativaLabel");

        /// <summary>The settings can always be stored.</summary>
        public override bool CanAccept => true;

        /// <summary>The time bands of the selected standard.</summary>
        public List<FasciaOraria> FasceOrarie => ElementoSelected?.FasceOrarie;

        public void SetCrudFunc<T>(Func<List<T>, bool, T> aggiungiElementFunc, Func<List<T>, bool, T, T> modificaElementFunc, object eliminaElementFunc, object duplicaElementFunc)
        {
            if (this is CrudElementBase<T> crud)
            {
                crud.AggiungiElementFunc = aggiungiElementFunc;
                crud.ModificaElementFunc = modificaElementFunc;
                crud.EliminaElementFunc = eliminaElementFunc as Func<T, bool>;
                crud.DuplicaElementFunc = duplicaElementFunc as Func<T, bool>;
            }
        }

        public virtual void SelectionChanged()
        {
            OnPropertyChanged("FasceOrarie");
        }

        public RelayCommand OkCommand => _okCommand ??= new RelayCommand(OkCommand_Execute);

        protected virtual void OkCommand_Execute(object obj)
        {
            Configurator.Instance.MainSettings2.Normative = Elementi.ToList();
            Configurator.Instance.Save();
        }
    }
}
