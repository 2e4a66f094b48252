/*
 * Code-behind for a results tab that lends the view model a dialog for picking views and keeps its
 * expanders open. When the data context becomes a MainWindowViewModel, SelectVisteDlg is stored as
 * the view-commands select function. View-model commands can then open the dialog without any
 * knowledge of windows.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    public partial class TabProjectRisultatiControl : UserControl
    {
        private MainWindowViewModel _mainVM => (MainWindowViewModel)(this.DataContext);
        #region "Costruttore"

        public TabProjectRisultatiControl()
        {
            this.InitializeComponent();
        }
        #endregion
        #region Select delle Viste

        /// <summary>
        /// Shows the view picker modally, owned by the window that holds this control. On confirm
        /// it returns the chosen views; on cancel it returns an empty list rather than null.
        /// </summary>
        List<NsVista> SelectVisteDlg(NsVista vista)
        {
            var dlg = new SelectVisteView(_mainVM, vista);
            var elementi = new List<NsVista>();
            if (dlg.ShowDialog(Window.GetWindow(this)).GetValueOrDefault())
            {
                elementi = dlg.ViewModel.ElementiSelected.ToList();
            }
            return elementi;
        }
        #endregion
        #region Gestione dello stato delle RadExpander
        /// <summary>
        /// Opens every expander as it loads, whatever state the markup gave it.
        /// </summary>
        private void RadExpander_Loaded(object sender, RoutedEventArgs e)
        {
            ((RadExpander)sender).IsExpanded = true;
        }

        private void RadPanelBar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        #endregion
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //1) Comandi Viste
            if (_mainVM != null)
            {
                _mainVM.TabRisultati.ComandiViste.SelectVisteFunc = SelectVisteDlg;
            }

        }

    }
}
