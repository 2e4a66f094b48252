/*
 * Lets the user pick views from the project's view list on the results tab, with the given view
 * preselected. ShowRaggruppa is fixed to false, so the grouping option never appears.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;



namespace MiriLia.NsModules.ViewModel
{
	public class SelectVisteVM : SelectElementBaseVM<NsVista>
	{
		private MainWindowViewModel _mainVM;
		public SelectVisteVM(MainWindowViewModel mainVM, NsVista vista) 
		{
			_mainVM = mainVM;
			Elementi = _mainVM.TabRisultati.ProjectViste;
			ElementiSelected.Add(vista);
			ElementiSelected.CollectionChanged += ElementiSelected_CollectionChanged;
		}

		public override string Title => Utility.LoadString("SelectVisteTitle");

		public override string BindingListLabel => Utility.LoadString("AvailableVisteLabel");

		public override bool ShowRaggruppa => false;
	}
}
