/*
 * Drives a color-map plot of spectral measures and the search for tonal components in it. A tonal
 * request is handled in one of three ways: it shows cached results, it filters the current
 * minimum-spectrum series and runs the analysis, or it first computes a minimum-spectrum series in
 * the background, registers and loads it as a measure, and then lets SonogrammaDeiMinimiShown
 * resume the pending search or highlight. The pending request lives in two static fields shared by
 * every instance, so these steps must run in that order and clear the fields when done. Dialogs
 * and windows are reached only through delegate properties. Background work toggles MainVM.IsBusy
 * and sends UI updates through the application dispatcher.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using log4net;
using ScottPlot;
using ScottPlot.Renderable;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MiriLia.NsModules.ViewModel
{
    public class SpectralColorMapVM : SpectralVMBase
    {
        /// <summary>
        /// Pending search configuration shared by all instances. It is set before a
        /// minimum-spectrum series is computed or a search starts, and set back to null once the
        /// search or highlight it describes has been started.
        /// </summary>
        private static ConfRicercaTonaliVM _showTonaliConf;
        /// <summary>
        /// Tonal row waiting to be highlighted. When it is non-null, SonogrammaDeiMinimiShown
        /// highlights it instead of running a new search. It is cleared together with
        /// _showTonaliConf after a successful highlight.
        /// </summary>
        private static LivelliAmbientaliReportVM _tonaleDaVisualizzare;

        private double _width;
        private double _positionX;
        private double _startX;
        private double _endX;
        private double _startY;
        private double _endY;
        private double _PlotHeight;
        private    ICloseableWindow _tonaliWindow;
        private    MiriLia.NsModules.Model.TipoMisuraVisualizzata _selectedTipoMisura;

        /// <summary>
        /// Both bounds of the X size limit are 60, which fixes it to that value; Y2 gets only a
        /// padding of 80.
        /// </summary>
        public override SizeLimit SizeLimitX { get;protected set; } = new SizeLimit() { min = 60,max = 60, pad = null };
        public override SizeLimit SizeLimitY2 { get; protected set; } = new SizeLimit() { min = null, max = null, pad = 80 };

        private ObservableCollection<MiriLia.NsModules.Model.TipoMisuraVisualizzata> _tipoMisureDisponibili = new ObservableCollection<MiriLia.NsModules.Model.TipoMisuraVisualizzata>();
        private    RelayCommand _AxisScaleSettingsCommand;
        private    RelayCommand _ColorPaletteSettingsCommand;
        private    RelayCommand _FiltraSonogrammaCommand;

        private bool _LinkToHistogramEProfilo = true;
        private    RelayCommand _VisualizzaTonaliCommand;

        /// <summary>
        /// Current color-bar intensity classes. They are passed to the palette dialog as its
        /// starting point and replaced with the dialog's result.
        /// </summary>
        public List<ColorIntensity> ColoriIntensità { get; set; } = new List<ColorIntensity>();
        private    RelayCommand _SetAxisScaleCommand;


        public SpectralColorMapVM(MainWindowViewModel mainVM):base(mainVM)
        {

        }    
        /// <summary>
        /// Fixed at 100; nothing in this class changes it.
        /// </summary>
        public int ColorBarSpace
        {
            get { return 100; }
        }
        public double PlotWidth
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged(nameof(PlotWidth));
            }
        }
        public double PositionX
        {
            get => _positionX;
            set
            {
                _positionX = value;
                OnPropertyChanged(nameof(PositionX));
            }
        }
        public double StartX
        {
            get => _startX;
            set
            {
                _startX = value;
                OnPropertyChanged(nameof(StartX));
                // Keeps PositionX at the midpoint of the X range using the current value of the
                // other bound. With EndX at 30, setting StartX to 10 gives 10 + (30 - 10) / 2 =
                // 20.
                PositionX = StartX + (EndX - StartX) / 2;
            }
        }
        public double EndX
        {
            get => _endX;
            set
            {
                _endX = value;
                OnPropertyChanged(nameof(EndX));
                // Same midpoint rule as StartX. With StartX at 10, setting EndX to 50 gives 10 +
                // (50 - 10) / 2 = 30.
                PositionX = StartX + (EndX - StartX) / 2;
            }
        }
        public double StartY
        {
            get => _startY;
            set
            {
                _startY = value;
                OnPropertyChanged(nameof(StartY));
            }
        }
        public double EndY       
        {
            get => _endY;
            set
            {
                _endY = value;
                OnPropertyChanged(nameof(EndY));
            }
        }
        public double PlotHeight
        {
            get => _PlotHeight;
            set
            {
                _PlotHeight = value;
                OnPropertyChanged(nameof(PlotHeight));
            }
        }

        public ObservableCollection<TipoMisuraVisualizzata> TipoMisureDisponibili
        {
            get { return _tipoMisureDisponibili; }
            set
            {
                _tipoMisureDisponibili = value;
                OnPropertyChanged(nameof(TipoMisureDisponibili));
            }
        }
        // Flag per attiavare/Disattivare l'aggiornamento del grafico sotto il sonogramma dove compare l'istogramma/spettro
        public bool LinkToHistogramEProfilo
        {
            get => _LinkToHistogramEProfilo;
            set
            {
                _LinkToHistogramEProfilo = value;
                OnPropertyChanged(nameof(LinkToHistogramEProfilo));
            }
        }
        /// <summary>
        /// True while a tonal window reference is held; VisualizzaTonaliCommand is disabled for
        /// that whole time.
        /// </summary>
        public bool IsTonaliViewOpen
        {
            get
            {
                return TonaliWindow != null;
            }
        }

        public ICloseableWindow TonaliWindow
        {
            get => _tonaliWindow;
            set
            {
                _tonaliWindow = value;
                OnPropertyChanged(nameof(TonaliWindow));
                // IsTonaliViewOpen has no setter, so its change is raised here, from the field it
                // is derived from.
                OnPropertyChanged(nameof(IsTonaliViewOpen));
            }
        }
        public MiriLia.NsModules.Model.TipoMisuraVisualizzata SelectedTipoMisura
        {
            get => _selectedTipoMisura;
            set
            {
                if (_selectedTipoMisura != value)
                {
                    // The plot refreshes only when one non-null selection replaces another. The
                    // first selection after null, or a clear to null, only raises the property
                    // change.
                    bool OnPropertyChandedRefresh = _selectedTipoMisura != null && value != null;
                    _selectedTipoMisura = value;
                    OnPropertyChanged(nameof(SelectedTipoMisura));
                    if (ScottPlott!=null && OnPropertyChandedRefresh)
                    {
                      ScottPlott.Refresh();
                    }
                }
            }
        }
        /// <summary>
        /// Azione eseguita al termine del cambiamento degli assi a seguito di movimento mouse o di settaggio manuale
        /// </summary>
        /// <param name="xAxis">Asse X</param>
        /// <param name="yAxis">Asse Y</param>
        internal    void AxisChanged(Axis xAxis,Axis yAxis)
        {
            // Forwards the new ranges in the order min X, max X, min Y, max Y; nothing happens if
            // no handler is set.
            AxisChangedAction?.Invoke(xAxis.Dims.Min,xAxis.Dims.Max,yAxis.Dims.Min, yAxis.Dims.Max);
        }

        internal    void ScaleAxis(AxisSettingsVM settings)
        {
        }


        public void    RicercaTonali(Misura misura,Sorgente sorgente, bool avanti,RicercaTonaliSurveyParameters surveyPars = null)
        {
            // Holds the search result inside the background task. It stays null for a method the
            // switch below does not handle, which ends in the "not found" message.
            ComponentiTonali tonali = null;
            
            //Elimina i tonali precedentemente identificati
            if ((misura.Metadata.measureId ==TimeSerie.NAME_SERIE_MINIMALSPECTRE && misura.FiltroSpiccoTimeHistory?.Count>0) || surveyPars!= null)
            {
                // Reached only for the minimum-spectrum series with a non-empty peak-filtered
                // history, or for any measure when survey parameters are given. Without a
                // reference normative in the project config, nothing happens at all.
                if (MainVM?.CurrentProject?.Config?.NormativaDiRiferimento != null)
                {
                    // The metadata is cast directly, so a measure whose metadata is not an
                    // OctaveMeasureDoc throws here. Its interval data feeds the minimum-spectrum
                    // parameters.
                    var omd = (OctaveMeasureDoc)misura.Metadata;

                    // The busy state is set on the calling thread before the task starts, and it
                    // is cleared at the end of the continuation.
                    MainVM.BusyMessage = MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("BusyMessageRicercaTonali");
                    MainVM.IsBusy = true;
                    Task.Run(() =>
                    {
                        // ==> la cache dei tonali viene splittata in tonali associate al nome dellla stessa misura nel caso delle misuret,
                        //     ma nel caso della serie di spettri dei minimi viene utilizzato il check-sum associato al tipo di ricerca.
                        //     Dato che la ricerca tonali può iniziare su una o l'altra direzione, la check-sum è la stessa, quindi la serie
                        //     riporta sempre i dati dell'ultima ricerca indipendentemente dalla direzione.
                        if(sorgente.Id=="#CCCCCCC#" && misura.Document!= null)
                        {
                            // Old results are cleared before the search, so when the new search
                            // finds nothing the previous tonals are not left behind.
                            misura.Document.Tonali = null;
                        }
                        else
                        {
                            sorgente.Tonali = null;
                        }

                        // Picks the Lp parameter table that matches the project's
                        // NormativaIsofoniche; ISO2023_226 and any value not listed use the 2023
                        // table.
                        Dictionary<double, LpParameters> activeLps = null;
                        // normativa isofoniche
                        PhonLevelNormative normativaIsoFoniche = MainVM.CurrentProject.Config.NormativaIsofoniche;
                        switch (normativaIsoFoniche)
                        {
                            case PhonLevelNormative.ISO2003_226:
                                activeLps = Configurator.Instance.LpParameters;
                                break;
                            case PhonLevelNormative.Lkeq_nmedia_1987_655:
                                activeLps = Configurator.Instance.LpParameters1987;
                                break;
                            case PhonLevelNormative.ISO2023_226:
                            default:
                                activeLps = Configurator.Instance.LpParameters2023;
                                break;
                        }

                        // aggiorno la normtiva di riferimento dell'analisi - se modificata in configurazione progetto
                        MainVM.CurrentProject.Config.NormativaDiRiferimento.Iso = MainVM.CurrentProject.Config.NormativaIsofoniche;

                        // The Iso value copied just above must be set before this point, because
                        // NormativaDiRiferimento is passed into the search parameters below.
                        switch (MainVM.CurrentProject.Config.MetodoCalcoloTonale)
                        {
                            case MetodoCalcoloTonale.PerSonogrammaDeiMinimi:
                                // Minimum-spectrum method: the peak-filtered history and the main
                                // history are analysed over the current Bands, using the measure
                                // interval and the total duration of its intervals in seconds. The
                                // document id becomes null when the measure has no document.
                                tonali = Analisi.AnalisiTonali?.RicercaTonali(
                                                                  new RicercaTonaliParameters(misura.FiltroSpiccoTimeHistory,
                                                                                  misura.MainTimeHistory,
                                                                                  Bands,
                                                                                  omd.IntervalloMisura.Value,
                                                                                  MiriLia.NsModules.Db.Sorgente.DurataIntervalli(omd.Intervalli).TotalSeconds,
                                                                                  MainVM.CurrentProject.Config.NormativaDiRiferimento,
                                                                                  activeLps,
                                                                                  sorgente,
                                                                                  misura.Document?.Id,
                                                                                  false
                                                                            )
                                                                );
                                    break;
                            case MetodoCalcoloTonale.PerSurvayISO_1996_2_2017:
                                // Survey method: the whole search is driven by the parameters
                                // returned by the ISO 1996-2 dialog.
                                tonali = Analisi.AnalisiTonali?.RicercaTonaliSurvey(surveyPars);
                                break;
                        }
                        return tonali;
                    }).ContinueWith((task) =>
                    {
                        // A failed search is logged and treated as one that found nothing, so the
                        // busy flag below is still reset.
                        if (task.IsFaulted) BaseLogged.log.Error(task.Exception);
                        ComponentiTonali t = task.IsFaulted ? null : task.Result;
                        // Only a result with at least one single tonal counts as found. A faulted
                        // task, a null result, null singles or an empty list all lead to the info
                        // message.
                        if (t?.TonaliSingole?.Count > 0)
                        {
                            // Results go back where they were cleared: on the document for the
                            // "#CCCCCCC#" source, otherwise on the source.
                            if (sorgente.Id == "#CCCCCCC#" && misura.Document!=null)
                            {
                                misura.Document.Tonali = t;
                            } 
                            else
                            {
                                sorgente.Tonali = t;
                            }
                            // The window is created on the UI thread. The returned reference sets
                            // TonaliWindow, which disables VisualizzaTonaliCommand until
                            // TonaliWindow is set back to null.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (t?.TonaliSingole?.Count > 0)
                                {
                                    TonaliWindow = VisualizzaTonaliFunc?.Invoke(t.TonaliSingole, sorgente);
                                }
                            });
                        }
                        else
                        {
                            // The message is formatted with the peak value of the filtered
                            // history, or with nothing when there is no filtered history.
                            var message = string.Format(MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("TonaliNonTrovateMessage"), misura.FiltroSpiccoTimeHistory?.ValoreSpicco);

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Shows the message through MainVM.ShowInfo, with 20 as its third
                                // argument.
                                MainVM.ShowInfo(message, null, 20);
                            });

                        }
                        // Runs after either branch, so the busy flag is reset even when nothing
                        // was found or the search failed.
                        MainVM.IsBusy = false;
                    });
                }

            }


        }

        /// <summary>
        /// Resumes the request left in _showTonaliConf when the given measure is the
        /// minimum-spectrum series. For any other measure, or when no request is pending, it does
        /// nothing.
        /// </summary>
        public void SonogrammaDeiMinimiShown(Misura misura)
        {
            if (_showTonaliConf != null) 
            {
                if (misura.Metadata.measureId == TimeSerie.NAME_SERIE_MINIMALSPECTRE)
                {
                    if (_tonaleDaVisualizzare == null)
                    {
                        // The peak filter is applied to the active view's first measure before
                        // searching, so the filtered history is rebuilt with the requested peak
                        // value.
                        FiltraSonogramma(_showTonaliConf);
                        // SORGENTE
                        Sorgente sorg = MainVM?.CurrentProject?.Sorgenti.FirstOrDefault(s => s.Id == _showTonaliConf.SorgenteSelezionata?.Sorgente?.Id)?.Sorgente;
                        // A source that is not in the project is accepted only for the "#CCCCCCC#"
                        // id, for which one is built from the measure interval with
                        // NsSorgente.GetSorgenteInteraMisura. Any other unknown id leaves sorg
                        // null and skips the search.
                        if (sorg == null && _showTonaliConf != null)
                        {
                            if (_showTonaliConf.SorgenteSelezionata?.Sorgente?.Id == "#CCCCCCC#")
                            {
                                sorg = NsSorgente.GetSorgenteInteraMisura(misura.Intervallo);
                            }
                        }
                        bool flagAll = _showTonaliConf?.UseAllTimeStamps ?? false;
                        // The request is cleared before the search, so a later call to this method
                        // does not start it again.
                        _showTonaliConf = null;
                        if (sorg != null)
                        {                  
                            RicercaTonali(misura, sorg, flagAll);
                        }
                    }
                    else
                    {
                        // A tonal row is waiting, so ShowTonaleIdentificata stores the
                        // configuration again and highlights the row if the series belongs to the
                        // selected source.
                        ShowTonaleIdentificata(_showTonaliConf, _tonaleDaVisualizzare);
                    }

                }
            }
        }

        /// <summary>
        /// Computes the minimum-spectrum series on a worker thread and stores it in
        /// conf.SerieDeiMinimi. It then registers and loads the series as a measure through
        /// ShowSonogrammaDeiMinimi on the UI thread.
        /// </summary>
        public void CalcolaSonogrammaDeiMinimi(ConfRicercaTonaliVM conf, OctaveMeasureDoc omc, MiriLia.NsModules.Db.UnitàDiMisura um)
        {
            Task.Run(() =>
            {
                if (MainVM == null)
                {
                    return;
                }
                MainVM.IsBusy = true;
                // The busy message is formatted with the window duration in seconds.
                MainVM.BusyMessage = String.Format(MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("BusyMessageSpettroMinimiMobile"), conf.Durata.TotalSeconds);
                SpettroDeiMinimiParam param = new SpettroDeiMinimiParam()
                {
                    Durata = conf.Durata,
                    Serie = conf.Serie,
                    Omc = omc,
                    Intervalli = conf.Intervalli,
                    UseAllTimeStamps = conf.UseAllTimeStamps,
                    UnitàDiMisura = um
                };
                // CALCOLO SERIE "SPETTRI DEI MINIMI"
                conf.SerieDeiMinimi = SpettriMedi.CalcolaSonogrammaDeiMinimi(param, MainVM.VistaAttiva?.IntervalliMaschereAssociate);

            }).ContinueWith((task) =>
            {
                // Without a project the continuation stops here, and the series is not shown.
                if (MainVM?.CurrentProject == null)
                {
                    return;
                }

                MainVM.IsBusy = false;
                // The project is marked as modified in cache, since a measure is about to be added
                // or updated.
                MainVM.CurrentProject.Status = ModifyStatus.ModifiedCached;

                // ShowSonogrammaDeiMinimi changes the document's measure collection and executes a
                // command, so it is dispatched to the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowSonogrammaDeiMinimi(conf);
                });


            });
        }

        /// <summary>
        /// Highlights a tonal row from a report in the spectral histogram. If the active measure is
        /// not the minimum-spectrum series, it computes that series first and leaves the row
        /// pending for SonogrammaDeiMinimiShown.
        /// </summary>
        public void ShowTonaleIdentificata(ConfRicercaTonaliVM conf, LivelliAmbientaliReportVM tonaleVM)
        {
            Misura misura = MainVM?.VistaAttiva?.FirstMisuraAssociata;
            // Stored even when none of the branches below applies, so the request stays pending.
            _showTonaliConf = conf;
            // Spettro deimini
            if (_showTonaliConf != null)
            {
                if (misura?.Metadata is OctaveMeasureDoc omd)
                {
                    if (MainVM?.Plot?.SpectralHistogramVM != null)
                    {
                        // se la serie selezionata non corrisponde agli archivi non visualizza il tonale all'interno del grafico
                        Sorgente s = _showTonaliConf.SorgenteSelezionata?.Sorgente;
                        bool isSerieValore = omd.measureId == TimeSerie.NAME_SERIE_MINIMALSPECTRE;
                        if (isSerieValore)
                        {
                            // The highlight happens only when the series was computed for the
                            // selected source. On a match the pending state is cleared and the
                            // row's busy flag is reset; otherwise both stay pending.
                            if (omd.SorgenteId == s?.Id)
                            {
                                MainVM.Plot.SpectralHistogramVM.HilightTonale(tonaleVM.RiepilogoTonali.Tonale);
                                _showTonaliConf = null;
                                _tonaleDaVisualizzare = null;
                                tonaleVM.IsBusy = false;

                            }
                        }
                        if (!isSerieValore)
                        {
                            _tonaleDaVisualizzare = tonaleVM;
                            // The literal 0 is passed as the unit of measure for this computation.
                            CalcolaSonogrammaDeiMinimi(conf, omd, 0);
                        }


                    }
                }
            }
        }



        #region Commands
        /// <summary>
        /// Created on first access and reused afterwards; every command below follows the same
        /// pattern.
        /// </summary>
        public RelayCommand AxisScaleSettingsCommand
        {
            get
            {
                if (_AxisScaleSettingsCommand == null)
                {
                    _AxisScaleSettingsCommand = new RelayCommand((p) => AxisScaleSettingsCommand_Execute(p), (p) => AxisScaleSettingsCommand_CanExecute(p));
                }

                return _AxisScaleSettingsCommand;
            }
        }

        private    void AxisScaleSettingsCommand_Execute(object obj)
        {
            // Opens the axis-scale settings without the time axis, for the active view's first
            // measure.
            SetAxisScaleParameter setAxisScaleParameter = new SetAxisScaleParameter()
            {
                ShowTimeAxis = false,
                FirstMisuraAssociata = MainVM?.VistaAttiva?.FirstMisuraAssociata
            };
            MainVM?.Plot?.SetAxisScale(setAxisScaleParameter);
        }
        private    bool AxisScaleSettingsCommand_CanExecute(object obj)
        {
            return true;
        }
        public RelayCommand ColorPaletteSettingsCommand
        {
            get
            {
                if (_ColorPaletteSettingsCommand == null)
                {
                    _ColorPaletteSettingsCommand = new RelayCommand((p) => ColorPaletteSettingsCommand_Execute(p), (p) => ColorPaletteSettingsCommand_CanExecute(p));
                }

                return _ColorPaletteSettingsCommand;
            }
        }

        private    void ColorPaletteSettingsCommand_Execute(object obj)
        {
            // The dialog starts from the current intensities and the active view's unit, or the
            // unit's default when there is no active view. A null result means nothing is applied.
            var res = GetColorIntensities?.Invoke(ColoriIntensità, MainVM?.VistaAttiva?.UnitàDiMisura ?? default(MiriLia.NsModules.Db.UnitàDiMisura));
            if (res != null)
            {
                // Settings apply only when the plotter supports a color bar; otherwise the result
                // is dropped and ColoriIntensità keeps its old value.
                if (ScottPlott is IPlotterColorMap s)
                {
                    s.SetColorBar(res.Intensities.ToList(), res.AmpiezzaClassiIntensità, res.ColorUnderIntensity, res.ColorOverIntensity);
                    ColoriIntensità = res.Intensities.ToList();
                    // The histogram takes the same settings only when it already holds mean
                    // spectra.
                    if (MainVM?.Plot?.SpectralHistogramVM?.SpettriMedi?.Count > 0)
                    {
                        MainVM.Plot.SpectralHistogramVM.SpettroPieno = res.SpettroPieno;
                        MainVM.Plot.SpectralHistogramVM.Settings = res;
                        MainVM.Plot.SpectralHistogramVM.Refresh();
                    }
                }
            }
        }

        private    bool ColorPaletteSettingsCommand_CanExecute(object obj)
        {
            return true;
        }
        public RelayCommand FiltraSonogrammaCommand
        {
            get
            {
                if (_FiltraSonogrammaCommand == null)
                {
                    _FiltraSonogrammaCommand = new RelayCommand((p) => FiltraSonogrammaCommand_Execute(p), (p) => FiltraSonogrammaCommand_CanExecute(p));
                }

                return _FiltraSonogrammaCommand;
            }
        }

        private    void FiltraSonogrammaCommand_Execute(object obj)
        {
            // Any exception while configuring or filtering is logged and swallowed, so the command
            // does not propagate it.
            try
            {
                // The filter dialog is opened for the "#CCCCCCC#" source id; a null result leaves
                // the sonogram untouched.
                var filtri = ConfiguraFiltriSonogramma?.Invoke("#CCCCCCC#");
                if (filtri != null)
                {
                    FiltraSonogramma(filtri);
                }

            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }

        }
        /// <summary>
        /// Builds the peak-filtered history of the active view's first measure from its main
        /// history, its bands and the chosen peak value. It then offers the main and filtered
        /// series as display choices.
        /// </summary>
        private    void FiltraSonogramma(ConfRicercaTonaliVM filtri)
        {
            if (MainVM?.VistaAttiva != null)
            {
                

                // Expects the measure's metadata to be an OctaveMeasureDoc; the result replaces
                // any earlier filtered history.
                MainVM.VistaAttiva.FirstMisuraAssociata.FiltroSpiccoTimeHistory = SpettriMedi.FiltraSonogramma(new FiltriSonogrammaParam() { Bands = ((OctaveMeasureDoc)MainVM.VistaAttiva.FirstMisuraAssociata.Metadata).bands, Serie = MainVM.VistaAttiva.FirstMisuraAssociata.MainTimeHistory, ValoreSpicco = filtri.ValoreSpicco});


                // A new collection replaces the list, so bindings receive one change notification
                // for the whole list.
                TipoMisureDisponibili = new ObservableCollection<MiriLia.NsModules.Model.TipoMisuraVisualizzata>()
                {
                    new MiriLia.NsModules.Model.TipoMisuraVisualizzata()
                    {
                        Label=MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MainMisuraLabel"),
                        Tipo=MiriLia.NsModules.Model.TipoMisuraVisualizzataEnum.Main
                    },
                    new MiriLia.NsModules.Model.TipoMisuraVisualizzata()
                    {
                        Label=MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraFiltroSpiccoLabel"),
                        Tipo=MiriLia.NsModules.Model.TipoMisuraVisualizzataEnum.FiltroSpicco
                    },
                };
                // Main is selected first. This follows the SelectedTipoMisura rules, so the plot
                // refreshes only when it replaces a different non-null selection.
                SelectedTipoMisura = TipoMisureDisponibili[0];
            }
        }


        private    bool FiltraSonogrammaCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand VisualizzaTonaliCommand
        {
            get
            {
                if (_VisualizzaTonaliCommand == null)
                {
                    _VisualizzaTonaliCommand = new RelayCommand((p) => VisualizzaTonaliCommand_Execute(p), (p) => VisualizzaTonaliCommand_CanExecute(p));
                }

                return _VisualizzaTonaliCommand;
            }
        }
        private    void VisualizzaTonaliCommand_Execute(object obj)
        {
            // Without a project configuration the command does nothing.
            if (MainVM?.CurrentProject?.Config != null)
            {
                // Modifica algoritmo con shif + T oppure Ctrl + T
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl))
                {                       
                   // Holding left Shift or left Ctrl when the command runs first lets the user
                   // pick the method. A null choice keeps the current one, and the choice is
                   // stored in the project config.
                   MainVM.CurrentProject.Config.MetodoCalcoloTonale = SelectMetodoCalcoloTonaleFunc?.Invoke(MainVM.CurrentProject.Config.MetodoCalcoloTonale) ?? MainVM.CurrentProject.Config.MetodoCalcoloTonale;
                }

                // Any method other than the two handled here does nothing.
                switch (MainVM.CurrentProject.Config.MetodoCalcoloTonale)
                {
                    case MetodoCalcoloTonale.PerSonogrammaDeiMinimi:
                        VisualizzaTonaliConMetodoDeiMinimi(obj);
                        break;
                    case MetodoCalcoloTonale.PerSurvayISO_1996_2_2017:
                        VisualizzaTonaliIso1996_2_2017(obj);
                        break;
                    default:
                        break;
                }

            }
        }

        private void VisualizzaTonaliIso1996_2_2017(object obj)
        {
            if (MainVM?.VistaAttiva != null)
            {
                // The dialog is seeded with the saved form configuration for ISO 1996-2.
                var conf = Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonaliIso1996_2_2017;
                 
                ConfRicercaTonaliIso1996_2_2017VM conf1 = RicercaTonaliIso1996_2_2017VMAction?.Invoke(MainVM, conf);
                if (conf1?.SorgenteSelezionata!=null)
                {
                    // Passing survey parameters satisfies the entry check of RicercaTonali for any
                    // measure, not just the minimum-spectrum series.
                    RicercaTonali(MainVM.VistaAttiva.FirstMisuraAssociata, conf1.SorgenteSelezionata.Sorgente, true, conf1.GetParameters());
                }
            }          
        }

        /// <summary>
        /// Minimum-spectrum method. It shows cached tonals when they match the request; otherwise
        /// it filters the current minimum series and searches, or computes that series first when
        /// another measure is active.
        /// </summary>
        private void VisualizzaTonaliConMetodoDeiMinimi(object obj)
        {
            if (MainVM?.VistaAttiva != null)
            {
                Misura misura = MainVM.VistaAttiva.FirstMisuraAssociata;
                OctaveMeasureDoc omc = misura.Metadata as OctaveMeasureDoc;
                if (omc != null)
                {
                    // A measure without its own source id falls back to the "#CCCCCCC#" id, which
                    // is passed to the dialog as the source to preselect.
                    string sorgId = string.IsNullOrEmpty(omc.SorgenteId) ? "#CCCCCCC#" : omc.SorgenteId;
                    bool isSerieValore = omc.measureId == TimeSerie.NAME_SERIE_MINIMALSPECTRE;

                    // A configuration passed as the command parameter skips the dialog. The dialog
                    // receives true, whether the active measure is not the minimum series, MainVM
                    // and the source id.
                    ConfRicercaTonaliVM conf = obj as ConfRicercaTonaliVM;
                    if (conf != null)
                    {
                        _showTonaliConf = conf;
                    } else
                    {
                        _showTonaliConf = RicercaTonaliAction?.Invoke(true, !isSerieValore, MainVM, sorgId);
                    }
                    if (_showTonaliConf != null)
                    {
                        // SORGENTE
                        Sorgente sorg = MainVM.CurrentProject?.Sorgenti.FirstOrDefault(s => s.Id == _showTonaliConf.SorgenteSelezionata?.Sorgente?.Id)?.Sorgente;
                        // Same fallback as in SonogrammaDeiMinimiShown: only the "#CCCCCCC#" id
                        // gets a source built from the measure interval.
                        if (sorg == null)
                        {
                            if (_showTonaliConf.SorgenteSelezionata?.Sorgente?.Id == "#CCCCCCC#")
                            {
                                sorg = NsSorgente.GetSorgenteInteraMisura(misura.Intervallo);
                            }
                        }
                        List<SingolaTonale> tonali;
                        // Cerco prima di tutto se ci sono giù tonali legati alla sorgente
                        var durataConfronto = !isSerieValore ? _showTonaliConf.Durata.TotalSeconds : omc.IntervalloMisura?.TotalSeconds ?? 0;
                        // Cached tonals are read from the source, or from the document in the
                        // "#CCCCCCC#" case and when no source was found.
                        if (sorg != null && sorg.Id != "#CCCCCCC#")
                        {
                             tonali = sorg.Tonali?.TonaliSingole;
                        }
                        else
                        {
                            tonali = misura.Document?.Tonali?.TonaliSingole;
                        }
                        // Confirmed tonals are always kept; others are kept only when both their
                        // interval duration and their peak value equal the request.
                        // durataConfronto is the requested window for an ordinary measure, and the
                        // series' own interval (0 if unset) for the minimum series. Example: a 60
                        // s window with peak 5 keeps an unconfirmed tonal with duration 60 and
                        // peak 5, but drops one with duration 30.
                        tonali = tonali?.Where(t => (t.Confermata) || (t.DurataIntervalloMisura ==durataConfronto && t.ValoreSpicco == _showTonaliConf.ValoreSpicco)).ToList();

                        // Se ci sono tonali già trovate mostro subito nella finestra di visualizzazione
                        if (!_showTonaliConf.Ricalcola && tonali?.Count > 0 && sorg != null)
                        {
                            // A non-empty filtered cache is shown directly unless Ricalcola is
                            // set, and the request is then finished.
                            TonaliWindow = VisualizzaTonaliFunc?.Invoke(tonali, sorg);
                            _showTonaliConf = null;
                        }
                        else
                        {
                              
                            // se la serie selezionata è tonale allora devo validare la serie selezionata
                            if (!isSerieValore)
                            {
                                // _showTonaliConf stays set, so SonogrammaDeiMinimiShown can
                                // resume the search when it is called for the new series.
                                CalcolaSonogrammaDeiMinimi(_showTonaliConf, omc, MainVM.VistaAttiva.UnitàDiMisura);  // crea la serie dello spettro dei minimi
                            }
                            else
                            {
                                // FILTRO SONOGRAMMA
                                FiltraSonogramma(_showTonaliConf);
                                // Read before the request is cleared, because the flag is still
                                // needed for the search.
                                bool flagAll = _showTonaliConf.UseAllTimeStamps;
                                _showTonaliConf = null;
                                if (sorg != null)
                                {
                                    RicercaTonali(misura, sorg,flagAll);
                                }
                            }

                        }
                    }

                }
            }
        }

        private    bool VisualizzaTonaliCommand_CanExecute(object obj)
        {
            // The command stays disabled while a tonal window is open.
            return !IsTonaliViewOpen;
        }

        public RelayCommand SetAxisScaleCommand
        {
            get
            {
                if (_SetAxisScaleCommand == null)
                {
                    _SetAxisScaleCommand = new RelayCommand((p) => SetAxisScaleCommand_Execute(p), (p) => SetAxisScaleCommand_CanExecute(p));
                }

                return _SetAxisScaleCommand;
            }
        }

        private    void SetAxisScaleCommand_Execute(object obj)
        {
            // Opens the axis-scale settings with default parameters.
            SetAxisScaleParameter setAxisScaleParameter = new SetAxisScaleParameter();
          MainVM?.Plot?.SetAxisScale(setAxisScaleParameter);

        }
        private    bool SetAxisScaleCommand_CanExecute(object obj)
        {
            return true;
        }
        #endregion
        /// <summary>
        /// Visualizza il sonogramma dello spettro dei minimi
        /// </summary>
        private    void ShowSonogrammaDeiMinimi(ConfRicercaTonaliVM conf)
        {
            // Base id of the series: the series name, then "/0/" when all timestamps are used or
            // "/1/" otherwise, then the main measure id and the window in seconds, each followed
            // by "/". Example: main measure "M1", 60 s, not all timestamps gives NAME/1/M1/60/.
            String id = TimeSerie.NAME_SERIE_MINIMALSPECTRE + ((conf.UseAllTimeStamps) ? "/0/" : "/1/") + conf.MainMeasureId + "/" + conf.Durata.TotalSeconds.ToString() + "/";

            if (MainVM?.VistaAttiva != null)
            {
                // Starts from a copy built from the active measure's metadata, then overrides the
                // fields that describe this minimum series.
                var newOmd = new OctaveMeasureDoc((OctaveMeasureDoc)MainVM.VistaAttiva.FirstMisuraAssociata.Metadata);
                newOmd.name                 = conf.Name;
                newOmd.measureId            = TimeSerie.NAME_SERIE_MINIMALSPECTRE;
                newOmd.Id                   = id;
                newOmd.IntervalloMisura     = conf.Durata;
                newOmd.Intervalli           = conf.Intervalli;
                newOmd.MainMeasureId        = conf.MainMeasureId;
                newOmd.UseAllTimeStamps     = conf.UseAllTimeStamps;
                newOmd.IntervalloMisura     = conf.Durata;
                // The source id stays empty when no source was selected.
                newOmd.SorgenteId           = conf.SorgenteSelezionata?.Id ?? string.Empty;
                newOmd.ValoreDiSpicco = conf.ValoreSpicco;

                //Benchè TripD2/TD2 non è valorizzato leggendo a retroso le serie nella misura principale posso ricavare a quale misura appartiene la serie dei minimi
                //ed inserirla nella giusta serie

                //Cerco Ùmisura esistente
                var misura = MainVM.SelectedDocument?.CategoryMisure.ThirdOctaveMeasures.FirstOrDefault(m => ((OctaveMeasureDoc)m.Metadata).CompareSpettroMinimi(newOmd));
                // Creo un nuevo ID -riccercando se esiste già per individuare corretamente il numero progressivo
                id = id + (MainVM.SelectedDocument?.CategoryMisure.ThirdOctaveMeasures.Where(tom => tom.Id.StartsWith(id))?.Count() ?? 0).ToString() + "/";

                // The suffix is the number of measures whose id starts with the base id, counted
                // before any removal. With two such measures, NAME/1/M1/60/ becomes
                // NAME/1/M1/60/2/.
                newOmd.Id = id;   //serve a rendere univoco l'id della misura spettro dei minimi se vengono generati valori diversi

                // Mi informo se la corrente misura è nuova di zecca oppure se il parametro spettro minimo è cambiato
                if (misura == null || misura.Id.EndsWith("/"))
                {
                    //Rimuovo in ogni caso la vecchia misura
                    if (misura != null)
                    {
                        // Reached when there is no matching measure or the match's id ends in "/".
                        // The match is removed and a new measure is added in its place.
                        MainVM.SelectedDocument?.CategoryMisure.ThirdOctaveMeasures.Remove(misura);
                    }

                    // Marked NewAdded, with the computed series as its main history and the copied
                    // metadata, under the selected document's measure category.
                    Misura newMisuraSpettrMinimi = new Misura()
                    {
                        Name = conf.Name,
                        ItemType = TreeViewItemType.SpettroMinimiMobile,
                        Id = id,
                        Status = ModifyStatus.NewAdded,
                        MainTimeHistory = conf.SerieDeiMinimi,
                        Parent = MainVM.SelectedDocument?.CategoryMisure,
                        Metadata = newOmd
                    };
                    MainVM.SelectedDocument?.CategoryMisure.ThirdOctaveMeasures.Add(newMisuraSpettrMinimi);
                    misura = newMisuraSpettrMinimi;
                }
                else
                {
                    // A match whose id does not end in "/" keeps its id and only gets the new
                    // series.
                    misura.MainTimeHistory  = conf.SerieDeiMinimi;

                    misura.Status = ModifyStatus.ModifiedCached;
                }
                // aggiorno la serie associata:
                MainVM.LoadMisuraCommand.Execute(misura);

            }
        }

        /// <summary>
        /// Every delegate below is called with ?., so when one is left unset the action that needs
        /// it does nothing, or keeps the current value.
        /// </summary>
        public Action<double, double, double, double> AxisChangedAction { get; set; }
        public Func<List<ColorIntensity>, MiriLia.NsModules.Db.UnitàDiMisura, ColorbarSettingsVM> GetColorIntensities { get; set; }
        public Func<string, ConfRicercaTonaliVM> ConfiguraFiltriSonogramma { get; set; }
        public Func<List<SingolaTonale>, Sorgente, ICloseableWindow> VisualizzaTonaliFunc { get; set; }
        public Func<bool, bool, MainWindowViewModel, string, ConfRicercaTonaliVM> RicercaTonaliAction { get; set; }
        public Func<MainWindowViewModel, RicercaTonaliSurveyParameters, ConfRicercaTonaliIso1996_2_2017VM> RicercaTonaliIso1996_2_2017VMAction { get; set; }
        public Func<MetodoCalcoloTonale, MetodoCalcoloTonale?> SelectMetodoCalcoloTonaleFunc { get; set; }
        public DateTime FirstTimstamp { get; set; }
    }
}
