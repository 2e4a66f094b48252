using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Window of the manual import of a measurement from a CSV file onto a measurement position;
    /// OK runs the view model's OkCommand, which adds the measurement to the project.
    /// </summary>
    public partial class ManualImportMeasurementView : OkCancelWindow
    {
        public ManualImportMeasurementVM ViewModel => DataContext as ManualImportMeasurementVM;

        public ManualImportMeasurementView(IsolationMainVM mainVM, MisurePosizione position)
        {
            InitializeComponent();
            var vm = new ManualImportMeasurementVM(mainVM, position);
            DataContext = vm;
            // The measurement added is listed in the processing tab too.
            OkCommand = new RelayCommand(p => { vm.OkCommand.Execute(p); mainVM.ProcessingTab.SetMeasurements(mainVM.CurrentProject?.NsDocs); });
            // The values read from the file are shown again when the bands change.
            vm.UpdateValues = bands => GridValori.Items.Refresh();
        }
    }
}
