/*
 * Dialog for adding measurements to a project. The constructor builds an
 * AddToProjectMeasurementsVM from the main view model and the spectral histogram view model, but
 * only when the main view model is an IsolationMainVM.
 */
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.Model.Settings.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;


namespace MiriLia.NsModules.NsIsolation.View
{
    public partial class AddToProjectMeasurementsView : OkCancelWindow
    {
        #region Interface Properties

        /// <summary>
        /// Yields null when no view model was built, because the as cast fails on a null
        /// DataContext or one of another type.
        /// </summary>
        new public AddToProjectMeasurementsVM ViewModel => base.DataContext as AddToProjectMeasurementsVM;
        #endregion

        #region Constructors
        public AddToProjectMeasurementsView(MainWindowViewModel mainVM, SpectralHistogramVM vM)
        {
            InitializeComponent();
            if (mainVM is IsolationMainVM m)
            {
                DataContext = new AddToProjectMeasurementsVM(m, vM);
            }
        }
        #endregion
    }
}
