/*
 * Edits one data source, held in the Sorgente dependency property, by mirroring its name and
 * description into two text boxes and writing edits back into the source. When the embedded events
 * table loads, the control creates its TabellaEventiVM from the owning MainWindow's view model and
 * the current source. It then hands that view model two callbacks, so the view model can make this
 * control rebind the interval grid or scroll to an interval. The Misura property holds the sample
 * history for XAML bindings; no code in this file reads it.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using static MiriLia.NsModules.View.MainWindow;
using static MiriLia.NsModules.ViewModel.MainWindowViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for SorgenteControl.xaml
    /// </summary>
    public partial class SorgenteControl : UserControl
    {
        public SorgenteControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the events table's Loaded handler, so it stays null until that handler has built
        /// the view model.
        /// </summary>
        public TabellaEventiVM TabellaEventi { get; set; }

        /// <summary>
        /// Changes are routed through OnSorgenteChanged so that the text boxes show the newly
        /// assigned source.
        /// </summary>
        public static readonly DependencyProperty SorgenteProperty =
          DependencyProperty.Register(nameof(Sorgente), typeof(NsSorgente), typeof(SorgenteControl), new PropertyMetadata(null, OnSorgenteChanged));

        /// <summary>
        /// Sorgente dati puntata da Da questo UserControl
        /// </summary>
        public NsSorgente Sorgente
        {
            get { return (NsSorgente)GetValue(SorgenteProperty); }
            set { SetValue(SorgenteProperty, value); }
        }
        /// <summary>
        /// Passo nella nuova sorgente, i campi della grafica con i dati della vecchia
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnSorgenteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SorgenteControl uc = d as SorgenteControl;
            uc.OnSorgenteChanged(e);
        }
        /// <summary>
        /// Sorgente already holds the new value when this runs, so a TextChanged handler fired by
        /// these assignments writes the same text back into the same source.
        /// </summary>
        private void OnSorgenteChanged(DependencyPropertyChangedEventArgs e)
        {
            var sorgente = e.NewValue as NsSorgente;
            // Assigning null leaves the boxes showing the previous source's text, while the
            // write-back handlers then find Sorgente null and do nothing.
            if (sorgente != null)
            {
                _sorgenteName.Text = sorgente.Name;
                _description.Text = sorgente.Description;
            }
        }
        /// <summary>
        /// Pushes every change of the box into the current source; the TextInput handlers below do
        /// the same write for typed input.
        /// </summary>
        private void _sorgenteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.Sorgente != null)
                this.Sorgente.Name = _sorgenteName.Text;
        }
        private void _description_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.Sorgente != null)
                this.Sorgente.Description = _description.Text;
        }

        /// <summary>
        /// Plain dependency property with no change callback, meant for bindings.
        /// </summary>
        public static readonly DependencyProperty MisuraProperty =
          DependencyProperty.Register(nameof(Misura), typeof(TimeHistory), typeof(SorgenteControl), new PropertyMetadata(null));

        /// <summary>
        /// Storico dei campioni contenuto nella sorgente dei dati
        /// </summary>
        public TimeHistory Misura
        {
            get { return (TimeHistory)GetValue(MisuraProperty); }
            set { SetValue(MisuraProperty, value); }
        }

        private void _sorgenteName_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.Sorgente != null)
                this.Sorgente.Name = _sorgenteName.Text;
        }
         
        private void _description_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.Sorgente != null)
                this.Sorgente.Description = _description.Text;
        }

        private void _timeHistory_CellEditEnded(object sender, Telerik.Windows.Controls.GridViewCellEditEndedEventArgs e)
        {
            var ele = e.EditingElement;
        }
        

        /// <summary>
        /// The view model is built only when the control's window has an owner that is a MainWindow
        /// and the table does not already carry a TabellaEventiVM, so a later Loaded event reuses
        /// the existing one.
        /// </summary>
        private void _eventsTableControl_Loaded(object sender, RoutedEventArgs e)
        {
             Window parent = Window.GetWindow(this);
            // Verifica che sender sia di tipo EventsTableControl
            if (sender is EventsTableControl evControl)
            {
                MainWindow mainWindow = parent?.Owner as MainWindow;
                // Crea il DataContext solo se il controllo non ha DataContext di tipo TabellaEventiVM
                if (mainWindow != null && !(evControl.DataContext is TabellaEventiVM))
                {
                    // Ripetizione massima: 3 tentativi
                    for (int i = 0; i < 3; i++)
                    {
                        // Each attempt builds a fresh view model. An exception moves on to the
                        // next of at most three attempts, and after the third failure the error is
                        // swallowed, leaving the table without the new context.
                        try
                        {
                            evControl.DataContext = this.TabellaEventi = new TabellaEventiVM(mainWindow.ViewModel, this.Sorgente);
                            // These callbacks let the view model drive the grid that this control
                            // owns, without holding a reference to the view.
                            TabellaEventi.UpdateTableEvent = new Action<int, IntervalloSorgente>(this.UpdateTableEvent);
                            TabellaEventi.ScrollToSelectedItem = new Action<IntervalloSorgente>(this.ScrollToSelectedItem);
                            // Raised after the callbacks are attached so that bindings on
                            // IsMultiSorgente are evaluated against the fully set-up view model.
                            TabellaEventi.OnPropertyChanged("IsMultiSorgente");
                        }
                        catch (Exception)
                        {
                            // In caso di eccezione, passa al tentativo successivo
                            continue;
                        }
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Scrolls before selecting so that the selected interval is already in view.
        /// </summary>
        private void ScrollToSelectedItem(IntervalloSorgente obj)
        {
            _eventsTableControl._intervalliGrid.ScrollIntoView(obj);
            _eventsTableControl._intervalliGrid.SelectedItem = obj;
        }

        /// <summary>
        /// The row index and new values are ignored: the whole grid is rebound so that it reloads
        /// every interval from its source.
        /// </summary>
        private void UpdateTableEvent(int rowIndex, IntervalloSorgente newValues)
        {
            _eventsTableControl._intervalliGrid.Rebind();
        }
    }
}
