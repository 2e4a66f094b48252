using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    public partial class SorgentiCommands
    {
        private readonly MainWindowViewModel _mainVM;
        private RelayCommand _associaSorgenteCommand;

        /// <summary>
        /// Associates the source (an NsSorgenteView) with the active view when it is shown there, drawing it on the view's
        /// plot, and takes it away when it is not.
        /// </summary>
        public RelayCommand AssociaSorgenteCommand => _associaSorgenteCommand ??= new RelayCommand(p =>
        {
            var mainVM = _mainVM;
            var vista = mainVM.VistaAttiva;
            if (p is not NsSorgenteView sorgente || vista == null)
                return;
            vista.SorgentiAssociate.Remove(sorgente.Id);
            if (sorgente.InVista)
            {
                vista.SorgentiAssociate.Add(sorgente.Id);
                mainVM.Plot?.ScottPlott?.HilightTimeHistory(sorgente.Internal, false);
            }
            else
                mainVM.Plot?.ScottPlott?.ClearHighlight(sorgente.Id, sorgente.Maschera);
            DrawSorgentiAction?.Invoke(mainVM.CurrentProject?.Sorgenti.Where(s => vista.SorgentiAssociate.Contains(s.Id)).ToDictionary(s => s.Id) ?? new(), vista.IntervalloTempo, true);
            if (mainVM.CurrentProject != null)
                mainVM.CurrentProject.Status = ModifyStatus.Modified;
        });
    }
}
