/*
 * Keeps the list's selection and the view model's ElementiSelected in step: on load the list
 * selects the views already picked, and each later selection change removes and adds the same
 * views in the model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>The dialog that picks views of the project (SelectVisteVM): the views picked are those selected in the list.</summary>
    public partial class SelectVisteView : ResourceDictionaries.View.OkCancelWindow
    {
        public SelectVisteView(MainWindowViewModel mainVM, NsVista vista)
        {
            InitializeComponent();
            ViewModel = new SelectVisteVM(mainVM, vista);
            DataContext = ViewModel;
        }

        public SelectVisteVM ViewModel { get; }

        private void ListViste_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var vista in ViewModel.ElementiSelected.Where(v => v != null))
                ListViste.SelectedItems.Add(vista);
        }

        private void ListViste_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (NsVista vista in e.RemovedItems)
                ViewModel.ElementiSelected.Remove(vista);
            // Selecting the stored views in ListViste_Loaded raises this handler with views
            // already held, so the Contains check keeps them from being added twice.
            foreach (NsVista vista in e.AddedItems)
                if (!ViewModel.ElementiSelected.Contains(vista))
                    ViewModel.ElementiSelected.Add(vista);
        }
    }
}
