/*
 * Holds the tone-calculation method chosen in a dialog. ModalitàSelected starts at the passed
 * mode, and ToneModes lists every defined MetodoCalcoloTonale value as the choices. CanAccept is
 * always true, so any choice, including the unchanged one, can be confirmed.
 */
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.ViewModel
{
	public class SelectToneModeVM : ViewModelBase
	{
		private MetodoCalcoloTonale _modalitàSelected;
		private List<MetodoCalcoloTonale> _toneModes = new List<MetodoCalcoloTonale>();
		public SelectToneModeVM(MetodoCalcoloTonale mode, MainWindowViewModel mainVM) 
		{
			ModalitàSelected = mode;
			ToneModes = Enum.GetValues(typeof(MetodoCalcoloTonale)).Cast<MetodoCalcoloTonale>().ToList();
			MainVM = mainVM;
		}

		public MainWindowViewModel MainVM { get; set; }

		public bool CanAccept => true;

		public List<MetodoCalcoloTonale> ToneModes { get => _toneModes; set { _toneModes = value; OnPropertyChanged("ToneModes"); } }

		public MetodoCalcoloTonale ModalitàSelected { get => _modalitàSelected; set { _modalitàSelected = value; OnPropertyChanged("ModalitàSelected"); } }
	}
}
