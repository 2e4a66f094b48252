/*
 * Rebuilds the columns of RiassuntoSorgentiGrid whenever the Sorgenti collection is assigned.
 * Building starts with a source-name column and a general group (duration, activation duration,
 * start, end and optional repetitions). It then adds one column group for each parameter of the
 * first element, holding a column per requested level and optional percentile columns. Which
 * columns appear depends on LivelliRichiesti and UseForPeriodo, so both must be set before
 * Sorgenti, because only assigning Sorgenti triggers a rebuild. Footer aggregates come from
 * SetAggregateFunction, and the finished grid is what the export handlers and the Excel-stream
 * delegate given to the view model write out.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using MiriLia.NsEnvironment.Converter;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.Converter;
using System.IO;

namespace MiriLia.NsModules.View
{
    /// <summary>
    ///     Interaction logic for RiassuntoSorgentiControl.xaml
    /// </summary>
    public partial class RiassuntoSorgentiControl
    {
        /// <summary>
        /// Group holding only the source-name column; the whole column-group collection is cleared
        /// and recreated on each rebuild.
        /// </summary>
        private const string GROUPNAME = "GroupSource";
        private const string GENERALGROUPNAME = "GroupGeneral";
        #region Constructor
        public RiassuntoSorgentiControl()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Set only by RiassuntoSorgenti_DataContextChanged, never by the column-building code; a
        /// later DataContext of another type leaves the previous value in place.
        /// </summary>
        public RiassuntoSorgentiVM ViewModel { get; set; }
        /// <summary>
        /// Assigned when the DataContext is a SorgentiPerPeriodoVM, at the same moment that view
        /// model receives the GetExcelStream delegate.
        /// </summary>
        public SorgentiPerPeriodoVM ViewModelPerPeriodo { get; set; }
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public string BusyMessage
        {
            get { return (string)GetValue(BusyMessageProperty); }
            set { SetValue(BusyMessageProperty, value); }
        }
        
        /// <summary>
        /// Suffix counter for level-column names; it is never reset, so names keep growing across
        /// rebuilds (for example LAeP0 on the first build and LAeP3 on a later one), which keeps
        /// them distinct.
        /// </summary>
        private int _numCol = 0;
        #endregion Properties

        #region DependencyProperty
        // Using a DependencyProperty as the backing store for IsBusy.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RiassuntoSorgentiControl), new PropertyMetadata((bool)false));

        // Using a DependencyProperty as the backing store for BusyMessage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BusyMessageProperty =
            DependencyProperty.Register("BusyMessage", typeof(string), typeof(RiassuntoSorgentiControl),
                new PropertyMetadata(Utility.LoadString("BusyMessageDef")));

        public System.Collections.ObjectModel.ObservableCollection<RiassuntoElement> Sorgenti
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<RiassuntoElement>)GetValue(SorgentiProperty); }
            set { SetValue(SorgentiProperty, value); }
        }

        /// <summary>
        /// The callback is passed in the coerce-value slot of PropertyMetadata, so the grid is
        /// rebuilt while the new value is being coerced, and that value is returned unchanged.
        /// </summary>
        public static readonly DependencyProperty SorgentiProperty =
            DependencyProperty.Register("Sorgenti", typeof(System.Collections.ObjectModel.ObservableCollection<RiassuntoElement>),
                typeof(RiassuntoSorgentiControl), new PropertyMetadata(new System.Collections.ObjectModel.ObservableCollection<RiassuntoElement>(), null, OnSorgentiChanged));

        /// <summary>
        /// Skips the rebuild when the target isn't this control or the value isn't an
        /// ObservableCollection of RiassuntoElement; setting null therefore leaves the existing
        /// columns as they are.
        /// </summary>
        private static object OnSorgentiChanged(DependencyObject d, object baseValue)
        {
            var riassuntoSorgentiControl = d as RiassuntoSorgentiControl;
            if (riassuntoSorgentiControl != null)
            {
                var sorgenti = baseValue as System.Collections.ObjectModel.ObservableCollection<RiassuntoElement>;
                if (sorgenti != null)
                {
                    // No level list is passed, so the per-parameter columns fall back to the
                    // current LivelliRichiesti value.
                    riassuntoSorgentiControl.SetTableColumns(sorgenti);
                }
            }
            return baseValue;
        }


        public IEnumerable<LivelliSorgente> LivelliRichiesti
        {
            get { return (IEnumerable<LivelliSorgente>)GetValue(LivelliRichiestiProperty); }
            set { SetValue(LivelliRichiestiProperty, value); }
        }

        /// <summary>
        /// Changing this property does not rebuild the grid by itself; its callback returns the
        /// value untouched, so new levels only show after Sorgenti is assigned again.
        /// </summary>
        public static readonly DependencyProperty LivelliRichiestiProperty =
            DependencyProperty.Register("LivelliRichiesti", typeof(IEnumerable<LivelliSorgente>),
                typeof(RiassuntoSorgentiControl), new PropertyMetadata(new List<LivelliSorgente>(), null, OnLivelliRichiestiChanged));

        private static object OnLivelliRichiestiChanged(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        /// <summary>
        /// When true, the duration column shows each source's DurataPeriodo under the
        /// reference-period header instead of DurataComplessiva.
        /// </summary>
        public bool UseForPeriodo
        {
            get { return (bool)GetValue(UseForPeriodoProperty); }
            set { SetValue(UseForPeriodoProperty, value); }
        }

        public static readonly DependencyProperty UseForPeriodoProperty =
            DependencyProperty.Register("UseForPeriodo", typeof(bool), typeof(RiassuntoSorgentiControl), new PropertyMetadata(false));

        // Using a DependencyProperty as the backing store for TimeHistoryCommand. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeHistoryActiveViewCommandProperty =
            DependencyProperty.Register("TimeHistoryActiveViewCommand", typeof(RelayCommand), typeof(RiassuntoSorgentiControl), new PropertyMetadata(null));

        public RelayCommand TimeHistoryActiveViewCommand
        {
            get { return (RelayCommand)GetValue(TimeHistoryActiveViewCommandProperty); }
            set { SetValue(TimeHistoryActiveViewCommandProperty, value); }
        }


        // Using a DependencyProperty as the backing store for TimeHistoryCommand. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeHistoryNewViewCommandProperty =
            DependencyProperty.Register("TimeHistoryNewViewCommand", typeof(RelayCommand), typeof(RiassuntoSorgentiControl), new PropertyMetadata(null));

        public RelayCommand TimeHistoryNewViewCommand
        {
            get { return (RelayCommand)GetValue(TimeHistoryNewViewCommandProperty); }
            set { SetValue(TimeHistoryNewViewCommandProperty, value); }
        }
        #endregion DependencyProperty

        #region Methods
        /// <summary>
        /// Clears the columns and groups first, so an empty collection leaves the grid with no
        /// columns at all. Otherwise it builds the fixed columns and then one section per parameter
        /// of the first element, assuming every element shares that parameter layout.
        /// </summary>
        private void SetTableColumns(System.Collections.ObjectModel.ObservableCollection<RiassuntoElement> elementi, IEnumerable<LivelliSorgente> livelli = null)
        {
            #region Set Columns


            RiassuntoSorgentiGrid.Columns.Clear();
            RiassuntoSorgentiGrid.ColumnGroups.Clear();
            if (elementi.Count() > 0)
            {
                GridViewDataColumn col;

                // Colonne delle sorgenti
                RiassuntoSorgentiGrid.ColumnGroups.Add(new GridViewColumnGroup() { Header = "", Name = GROUPNAME });
                // The source-name column sits in its own group with an empty header and carries
                // the footer label of the aggregate row.
                col = new GridViewDataColumn()
                {
                    Header = Utility.LoadString("SorgenteColumnHeader"),
                    ColumnGroupName = GROUPNAME,
                    DataMemberBinding = new Binding("Sorgente.Name") { Mode = BindingMode.OneWay }
                };

                col.Footer = Utility.LoadString("AggregatiHeader");
                col.FooterTextAlignment = TextAlignment.Center;
                RiassuntoSorgentiGrid.Columns.Add(col);

                RiassuntoSorgentiGrid.ColumnGroups.Add(new GridViewColumnGroup() { Header = Utility.LoadString("GeneralTabHeader"), Name = GENERALGROUPNAME });

                // Colonne "di default"
                #region Durata
                if (LivelliRichiesti.Contains(LivelliSorgente.DurataComplessiva) || LivelliRichiesti.Contains(LivelliSorgente.LAsp))
                {
                    // Reached when either DurataComplessiva or LAsp is among the requested levels;
                    // both branches format the TimeSpan through TimeSpanToStringOver24.
                    if (!this.UseForPeriodo)
                    {
                        col = new GridViewDataColumn()
                        {
                            Header = Utility.LoadString("DurataComplessiva"),
                            ColumnGroupName = GENERALGROUPNAME,
                            DataMemberBinding = new Binding("Sorgente.DurataComplessiva") { Mode = BindingMode.OneWay, Converter = new TimeSpanToStringOver24() }
                        };
                    }
                    else
                    {
                        col = new GridViewDataColumn()
                        {
                            Header = Utility.LoadString("PeriodoDiRiferimentoTitle"),
                            ColumnGroupName = GENERALGROUPNAME,
                            DataMemberBinding = new Binding("Sorgente.DurataPeriodo") { Mode = BindingMode.OneWay, Converter = new TimeSpanToStringOver24() }
                        };
                    }
                    // Both variants get the DurataComplessiva footer aggregate
                    // (AggregateDurataFunction(false)), even when the column shows DurataPeriodo.
                    // The null parameter is accepted because that switch case does not read it.
                    SetAggregateFunction(LivelliSorgente.DurataComplessiva, col, null);
                    RiassuntoSorgentiGrid.Columns.Add(col);
                }
                #endregion Durata
                #region Durata Attivazioni
                // The activation-duration column is always added, regardless of the requested
                // levels, and gets the activation form of the duration aggregate.
                col = new GridViewDataColumn()
                {
                    Header = Utility.LoadString("DurataAttivazioneNelPeriodo"),
                    ColumnGroupName = GENERALGROUPNAME,
                    DataMemberBinding = new Binding("Sorgente.DurataAttivazioneNelPeriodo") { Mode = BindingMode.OneWay, Converter = new TimeSpanToStringOver24() }
                };
                SetAggregateFunction(LivelliSorgente.DurataAttivazioni, col, null);
                RiassuntoSorgentiGrid.Columns.Add(col);

                #endregion Durata Attivazioni
                #region Start-End
                // Start and end times both use the application-wide StringFormatTime resource;
                // FindResource throws if that resource is missing, aborting the rebuild.
                RiassuntoSorgentiGrid.Columns.Add(new GridViewDataColumn()
                {
                    Header = Utility.LoadString("Start"),
                    ColumnGroupName = GENERALGROUPNAME,
                    IsSortable = true,
                    DataFormatString = Application.Current.FindResource("StringFormatTime").ToString(),
                    DataMemberBinding = new Binding("Sorgente.IstanteIniziale") {Mode = BindingMode.OneWay}
                });
                RiassuntoSorgentiGrid.Columns.Add(new GridViewDataColumn()
                {
                    Header = Utility.LoadString("End"),
                    ColumnGroupName = GENERALGROUPNAME,
                    DataFormatString = Application.Current.FindResource("StringFormatTime").ToString(),
                    DataMemberBinding = new Binding("Sorgente.IstanteFinale") { Mode = BindingMode.OneWay }
                });
                #endregion Start-End

                // Colonne in base ai parentesi in visualizzazione
                #region RipetizioniSorgente
                if (LivelliRichiesti.Contains(LivelliSorgente.RipetizioniSorgente))
                {
                    RiassuntoSorgentiGrid.Columns.Add(new GridViewDataColumn
                    {
                        Header = Utility.LoadString("RipetizioniSorgente"),
                        ColumnGroupName = GENERALGROUPNAME,
                        DataFormatString = "D",
                        DataMemberBinding = new Binding("Sorgente.Ripetizioni") { Mode = BindingMode.OneWay }
                    });
                }
                #endregion RipetizioniSorgente
                #region Sezioni parametri
                // Parameter indices come from the first element only, and each pass receives the
                // level list given to this method (null here, hence LivelliRichiesti).
                for (var i = 0;
             i < elementi.First().Parametri.Count;
             i++)
                {
                    this.SetSorgenteColumns(elementi, i, livelli, elementi.First().Parametri[i]);
                }
                #endregion Sezioni parametri

            }
            #endregion Set Columns
        }

        /// <summary>
        /// Adds the column group for one parameter and one column per requested level that carries
        /// a TypeLivelliSorgenteAttribute, then appends the percentile columns for the same group.
        /// </summary>
        private void SetSorgenteColumns(System.Collections.ObjectModel.ObservableCollection<RiassuntoElement> elementi,
                                        int i,
                                        IEnumerable<LivelliSorgente> livelli, RiassuntoParametro riassuntoParametro)
        {
            try
            {
                // Callers that pass no level list get the control's LivelliRichiesti.
                if (livelli == null) livelli = this.LivelliRichiesti;

                // The element looked up here and riassuntoParametro both come from index i of the
                // first element when called from SetTableColumns. The group name is derived from
                // its Id, for example Id 3 gives Group3.
                var parametro = elementi.First().Parametri[i];
                var groupName = "Group" + parametro.Id;

                GridViewDataColumn col;

                // Aggiungo il gruppo colonne che comprende tutte le colonne per questo parametro
                var columnGroup = new GridViewColumnGroup() { Header = parametro.Name, Name = groupName };
                // A group with the same name is added only once, so two parameters sharing an Id
                // share one header; the columns of both are still added under it.
                var e = RiassuntoSorgentiGrid.ColumnGroups.FirstOrDefault(g => g.Name == groupName);
                if (e == null)
                {
                    RiassuntoSorgentiGrid.ColumnGroups.Add(columnGroup);
                }

                // Per ogni valore di livello richiesto
                foreach (LivelliSorgente l in livelli)
                {
                    // no perché son doppiorioni
                    if (l == LivelliSorgente.DurataComplessiva || l == LivelliSorgente.RipetizioniSorgente || l == LivelliSorgente.Percentili)
                        continue;

                    // Prendo le info dell'attributo
                    var attr = l.GetType().GetMember(l.ToString())[0].GetCustomAttributes(typeof(TypeLivelliSorgenteAttribute), false);
                    // Levels whose enum member has no TypeLivelliSorgenteAttribute produce no
                    // column. DurataComplessiva and RipetizioniSorgente are skipped because the
                    // general group already covers them, and Percentili is skipped because
                    // SetPercentiliColumns handles it.
                    if (attr.Length > 0)
                    {
                        var t = attr[0] as TypeLivelliSorgenteAttribute;
                        if (t != null)
                        {
                            // The attribute's TypeLivello picks format and type together. Time
                            // gives StringFormatTime and DateTime, Double gives F1 and double, Int
                            // gives D and int, TimeSpan gives no format string plus the
                            // TimeSpanToStringOver24 converter, and any other value gives F1 and
                            // double. The binding indexes LivelliSingoli by parameter Id and then
                            // level name, e.g. Sorgente.LivelliSingoli[3][LAFMax], and shows "0"
                            // on a null or failed lookup.
                            col = new GridViewDataColumn()
                            {
                                Name = l.ToString() + (_numCol++).ToString(),
                                Header = riassuntoParametro.GetLabelParametro(l),
                                ColumnGroupName = groupName,
                                DataFormatString = t.TypeLivello == TypeLivelliSorgente.Time
                                    ? Application.Current.FindResource("StringFormatTime").ToString()
                                    : t.TypeLivello == TypeLivelliSorgente.Double
                                            ? "F1"
                                            : t.TypeLivello == TypeLivelliSorgente.Int
                                                    ? "D"
                                                    : t.TypeLivello == TypeLivelliSorgente.TimeSpan ? "" : "F1",
                                DataType = t.TypeLivello == TypeLivelliSorgente.Time
                                    ? typeof(DateTime)
                                    : t.TypeLivello == TypeLivelliSorgente.Double
                                        ? typeof(double)
                                        : t.TypeLivello == TypeLivelliSorgente.Int
                                            ? typeof(int)
                                            : t.TypeLivello == TypeLivelliSorgente.TimeSpan ? typeof(TimeSpan) : typeof(double),
                                DataMemberBinding = new Binding($"Sorgente.LivelliSingoli[{parametro.Id}][{l}]")
                                {
                                    Mode = BindingMode.OneWay,
                                    TargetNullValue = "0",
                                    FallbackValue = "0",
                                    Converter = t.TypeLivello == TypeLivelliSorgente.TimeSpan
                                        ? new TimeSpanToStringOver24()
                                        : null
                                },
                                IsSortable = false,
                                IsFilterable = false
                            };

                            // Attaches the footer aggregate for this level, computed over this
                            // parameter's Id; levels without a matching case get an empty footer.
                            SetAggregateFunction(l, col, riassuntoParametro);

                            RiassuntoSorgentiGrid.Columns.Add(col);
                        }
                    }
                }

                // Percentile columns always come after the level columns of the same parameter
                // group.
                this.SetPercentiliColumns(livelli, groupName, riassuntoParametro.Id);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds nothing unless Percentili is requested and the DataContext can be cast to
        /// RiassuntoSorgentiVM, since the percentile list is read from that view model's current
        /// project configuration.
        /// </summary>
        private void SetPercentiliColumns(IEnumerable<LivelliSorgente> livelli, string groupName, string parametroId)
        {
            // Aggiungo le colonne per ogni percentile richiesto
            if (livelli.Contains(LivelliSorgente.Percentili))
            {
                // The percentile list is reached through the view model's MainVM and
                // CurrentProject, so both must be available once the DataContext casts to
                // RiassuntoSorgentiVM.
                var riassuntoVM = DataContext as RiassuntoSorgentiVM;
                if (riassuntoVM != null)
                {
                    foreach (var p in riassuntoVM.MainVM.CurrentProject.Config.Percentili)
                    {
                        // Each configured percentile p gets one column, with name and header
                        // formatted without decimals (90 becomes L90). Every such column binds the
                        // same Percentili entry, and PercentiliLevelToSingoloPercentile picks the
                        // value using p cast to int.
                        var col = new GridViewDataColumn()
                        {
                            Name = $"L{p:F0}",
                            Header = $"L{p:F0}",
                            ColumnGroupName = groupName,
                            DataFormatString = "F1",
                            DataType = typeof(double),
                            IsSortable = false,
                            IsFilterable = false,
                            DataMemberBinding = new Binding($"Sorgente.LivelliSingoli[{parametroId}][{LivelliSorgente.Percentili}]")
                            {
                                Mode = BindingMode.OneWay,
                                Converter = new PercentiliLevelToSingoloPercentile(),
                                ConverterParameter = (int)p
                            }
                        };
                        RiassuntoSorgentiGrid.Columns.Add(col);
                    }

                }
            }

        }

        /// <summary>
        /// Replaces any previous aggregates with the one matching the level. Leq, max and min
        /// values are shown with one decimal, and the instants of max and min are left unformatted.
        /// Only the Leq, max, min and instant cases read riassuntoParametro, so callers passing
        /// null must limit themselves to the two duration levels.
        /// </summary>
        private void SetAggregateFunction(LivelliSorgente l, GridViewDataColumn col,
            RiassuntoParametro riassuntoParametro)
        {
            col.AggregateFunctions.Clear();

            switch (l)
            {
                case LivelliSorgente.LAeP:
                    col.AggregateFunctions.Add(new AggregateLeqFunction(riassuntoParametro.Id)
                    {
                        ResultFormatString = "{0:F1}"
                    });
                    break;

                case LivelliSorgente.LAFMax:
                    col.AggregateFunctions.Add(new AggregateMaxFunction(riassuntoParametro.Id)
                    {
                        ResultFormatString = "{0:F1}"
                    });
                    break;

                case LivelliSorgente.IstanteLAFMax:
                    col.AggregateFunctions.Add(new AggregateTimeMaxFunction(riassuntoParametro.Id));
                    break;

                case LivelliSorgente.LAFMin:
                    col.AggregateFunctions.Add(new AggregateMinFunction(riassuntoParametro.Id)
                    {
                        ResultFormatString = "{0:F1}"
                    });
                    break;

                case LivelliSorgente.IstanteLAFMin:
                    col.AggregateFunctions.Add(new AggregateTimeMinFunction(riassuntoParametro.Id));
                    break;
                case LivelliSorgente.DurataComplessiva:
                    // false selects the overall-duration form of AggregateDurataFunction; the
                    // DurataAttivazioni case below passes true.
                    col.AggregateFunctions.Add(new AggregateDurataFunction(false));
                    break;
                case LivelliSorgente.DurataAttivazioni:
                    col.AggregateFunctions.Add(new AggregateDurataFunction(true));
                    break;
            }

            // Runs for every level, including those with no aggregate, so all footers share the
            // same alignment.
            col.FooterTextAlignment = TextAlignment.Center;
        }
        #endregion Methods

        #region Events
        private void ExportToXls_Click(object sender, RoutedEventArgs e)
        {
            // Export handlers pass the grid as currently built, so the exported columns match the
            // last rebuild.
            Utility.ExportToXls(RiassuntoSorgentiGrid);
        }

        private void ExportToCsv_Click(object sender, RoutedEventArgs e)
        {
            Utility.ExportToCsv(RiassuntoSorgentiGrid);
        }

        private void ExportToHtml_Click(object sender, RoutedEventArgs e)
        {
            Utility.ExportToHtml(RiassuntoSorgentiGrid);
        }

        #endregion Events

        /// <summary>
        /// The first matching branch wins. Only the SorgentiPerPeriodoVM branch hands out the Excel
        /// delegate, letting that view model request an export of this grid into a stream it
        /// supplies.
        /// </summary>
        private void RiassuntoSorgenti_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is SorgentiPerPeriodoVM viewModel)
            {
                this.ViewModelPerPeriodo = viewModel;
                viewModel.GetExcelStreamFunc = GetExcelStream;
            }
            else if (DataContext is RiassuntoSorgentiVM riassuntoViewModel)
            {
                this.ViewModel = riassuntoViewModel;
            }
        }

        /// <summary>
        /// Writes the current grid contents into the stream provided by the caller, which remains
        /// responsible for creating and disposing it.
        /// </summary>
        private void GetExcelStream(Stream stream)
        {
            Utility.ExportToExcel(RiassuntoSorgentiGrid, stream);
        }
    }
}
