/*
 * Keeps the selection of a nested sources grid in step with the AnalisiLivelliAmbientaliVM in the
 * DataContext. On load the VM prepares its selected sources and they are copied into the grid
 * while a flag mutes the selection handler. Later changes made in the grid are forwarded to the VM
 * one source at a time. Title entries in the parameter list cannot be clicked.
 */
using MiriLia.NsModules.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

// L'elemento di modello Controllo utente è documentato all'indirizzo https://go.microsoft.com/fwlink/?LinkId=234236

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Controllo per la sezione Confogurazione della strumentazione per le analisi dei livelli ambientali
    /// </summary>
    public partial class ConfAnalisiLivelliAmbientaliControl : UserControl
    {
        /// <summary>
        /// True only while Loaded fills the grid from the VM, so the handler does not send those
        /// additions back to the VM as new selections.
        /// </summary>
        private bool _initSelezionaSorgenti = false;

        public ConfAnalisiLivelliAmbientaliControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears and refills the grid selection without setting the guard flag, so each addition
        /// reaches the selection handler once it is subscribed.
        /// </summary>
        private void InitSorgeniSelezionate(System.Collections.ObjectModel.ObservableCollection<NsSorgente>  sorgentiSelezionate)
        {
            GridSorgentiDisponibili.GridSorgentiDisponibili.SelectedItems.Clear();
            foreach (var item in sorgentiSelezionate)
            {
                GridSorgentiDisponibili.GridSorgentiDisponibili.SelectedItems.Add(item);
            }                
        }

        private void RadGridView_SelectionChanged(object? sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            // Each added source is selected and each removed one deselected in the VM; the loops
            // cast every item to NsSorgente.
            if ((DataContext is AnalisiLivelliAmbientaliVM vm) && (_initSelezionaSorgenti == false))
            {
                foreach (NsSorgente item in e.AddedItems)
                {
                    vm.SelezionaSorgente(item);
                }

                foreach (NsSorgente item in e.RemovedItems)
                {
                    vm.DeselezionaSorgente(item);
                }
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The selection is cleared before the DataContext check, so without this view model
            // the grid is left with nothing selected.
            GridSorgentiDisponibili.GridSorgentiDisponibili.SelectedItems.Clear();

            if (DataContext is AnalisiLivelliAmbientaliVM vm)
            {
                _initSelezionaSorgenti = true;
                // The VM builds its selection first, then the grid mirrors SorgentiSelezionate
                // while the flag keeps these additions from calling SelezionaSorgente again.
                vm.InitSorgentiSelezionate();
                foreach (var item in vm.SorgentiSelezionate)
                {
                    this.GridSorgentiDisponibili.GridSorgentiDisponibili.SelectedItems.Add(item);
                }
                _initSelezionaSorgenti = false;
            }        
        }

        private void GridSorgentiDisponibili_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached when the inner grid loads rather than at construction.
            GridSorgentiDisponibili.SelectionChanged += RadGridView_SelectionChanged;
        }

        private void ListParameter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = e.Source as ContentControl;
            if (item is not null)
            {
                if (item.Content is NsMisuraView misuraview)
                {
                    // Marking the preview event handled stops the click before the list sees it,
                    // so title entries cannot be selected.
                    if (misuraview.IsTitolo == true)
                        e.Handled = true;
                }                
            }
        }
    }
}
