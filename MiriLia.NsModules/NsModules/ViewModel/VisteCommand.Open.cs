using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    public partial class VisteCommand
    {
        private RelayCommand _apriVisteCommand;

        /// <summary>Asks the user for views of the project (starting from the active one) and opens each one picked.</summary>
        public RelayCommand ApriVisteCommand => _apriVisteCommand ??= new RelayCommand(_ =>
        {
            foreach (var vista in SelectVisteFunc(_mainVM.VistaAttiva))
                _mainVM.TabRisultati.OpenItemCommand.Execute(vista);
        }, _ => SelectVisteFunc != null && _mainVM.TabRisultati.ProjectViste.Count > 0);
    }
}
