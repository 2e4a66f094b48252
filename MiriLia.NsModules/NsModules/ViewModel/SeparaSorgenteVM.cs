/*
 * View model for a naming dialog that holds a new name and a link flag; every name change, direct
 * or through the command, also signals CanAccept, which demands a non-blank name unused by the
 * main view model's available sources.
 */
using MiriLia.NsUtility;
using System;
using System.Linq;

namespace MiriLia.NsModules.ViewModel
{
    public class SeparaSorgenteVM : ViewModelBase
    {
        private MainWindowViewModel _mainVM;
        private string _nuovoNome = string.Empty;
        private bool _collegaToOriginale;

        public SeparaSorgenteVM(MainWindowViewModel mainVM, string nuovoNome)
        {
            _mainVM = mainVM;
            NuovoNome = nuovoNome;
        }

        public string NuovoNome { get => _nuovoNome; 
            set { _nuovoNome = value; OnPropertyChanged("NuovoNome");OnPropertyChanged("CanAccept"); } }
        public bool CollegaToOriginale { get => _collegaToOriginale; set { _collegaToOriginale = value; OnPropertyChanged("CollegaToOriginale"); } }
        /// <summary>
        /// Recomputed on each read; blank text or a name equal to an existing entry's Name gives
        /// false.
        /// </summary>
        public bool CanAccept { get => !String.IsNullOrWhiteSpace(NuovoNome) && _mainVM.TabRisultati.SorgentiDisponibili.FirstOrDefault(sd=> sd.Name == NuovoNome)==null; }


        private RelayCommand _NuovoNomeChangedCommand;
        public RelayCommand NuovoNomeChangedCommand
        {
            get
            {
                if (_NuovoNomeChangedCommand == null)
                {
                    // Built on first access and reused afterwards.
                    _NuovoNomeChangedCommand = new RelayCommand(NuovoNomeChangedCommand_Execute);
                }
                return _NuovoNomeChangedCommand;
            }
        }

        private void NuovoNomeChangedCommand_Execute(object obj)
        {
            // A null argument throws here.
            NuovoNome = obj.ToString();
        }
    }
}
