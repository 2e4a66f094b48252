/*
 * Isolation-module plot view model that extends the shared PlotVM with actions on the main window
 * view model's selected measurement and current project. Adding a mask also stores a named copy of
 * its source in the measurement's document. The remove-mask command undoes this by source id in
 * the plot highlight, the project and the document. The axis-scale command runs the shared axis
 * logic with the histogram-and-profile link forced on for that call.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using MiriLia.NsModules.DataEngine;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class IsolationPlotVM : PlotVM
    {
        public string PlotId { get; set; } = string.Empty;

        private RadObservableCollection<SpectreValue> _spectreValues = new RadObservableCollection<SpectreValue>();

        public IsolationPlotVM(MainWindowViewModel mainVM, IPlotter? plotter = null) : base(mainVM, plotter, ModulesEnum.NsIsolation)
        {

        }

        public RadObservableCollection<SpectreValue> SpectreValues
        {
            get { return _spectreValues; }
            set { _spectreValues = value; OnPropertyChanged("SpectreValues"); }
        }

        /// <summary>
        /// The result is whatever the base returns. Only when it is non-null and the selected
        /// measurement has a document, a copy named "Mask_" plus the source id is added to that
        /// document and the document is flagged as modified. Each of the copy's intervals is passed
        /// through Normalize with the measurement's first timestamp.
        /// </summary>
        public override NsSorgente? AddMask()
        {
            var s = base.AddMask();
            if (s != null)
            {
                if (this.MainVM?.MisuraSelected?.Document != null)
                {
                    var nSorgente = new Sorgente(s.Sorgente) { Name = "Mask_" + s.Sorgente.Id };
                    nSorgente.Intervalli = nSorgente.Intervalli.Select(i => i.Normalize(MainVM.MisuraSelected.FirstTimeStamp)).ToList();
                    MainVM.MisuraSelected.Document.AddSorgente([nSorgente]);
                    MainVM.MisuraSelected.Document.Status = ModifyStatus.Modified;
                }
            }
            return s;
        }

        RelayCommand? _removeMaskCommand;
        public RelayCommand RemoveMaskCommand
        {
            get
            {
                if (_removeMaskCommand == null)
                {
                    _removeMaskCommand = new RelayCommand(RemoveMaskCommand_Execute, RemoveMaskCommand_CanExecute);
                }
                return _removeMaskCommand;
            }
        }

        /// <summary>
        /// The parameter must be the source id as a string; any other value, a missing project or a
        /// measurement without a document does nothing. Only when the id is found among the
        /// project's sources are the highlight cleared, the source removed, the project flagged
        /// modified and the id removed from the document.
        /// </summary>
        void RemoveMaskCommand_Execute(object obj)
        {
            if(obj is string sorgenteId)
            {
                if (MainVM?.CurrentProject != null)
                {
                    if (this.MainVM?.MisuraSelected?.Document != null)
                    {
                        var toRemove = this.MainVM.CurrentProject.Sorgenti.FirstOrDefault(s => s.Id == sorgenteId);
                        if(toRemove!= null)
                        {
                            ScottPlott?.ClearHighlight(sorgenteId, true);
                            this.MainVM.CurrentProject.Sorgenti.Remove(toRemove);
                            MainVM.CurrentProject.Status = ModifyStatus.Modified;
                            this.MainVM.MisuraSelected?.Document.RemoveSorgente(sorgenteId);
                        }
                    }
                }
            }
        }
        bool RemoveMaskCommand_CanExecute(object obj)
        {
            return true;
        }

        RelayCommand? _SetAxingScaleCommand;
        public RelayCommand? SetAxingScaleCommand
        {
            get
            {
                if (_SetAxingScaleCommand == null)
                {
                    _SetAxingScaleCommand = new RelayCommand(SetAxingScaleCommand_Execute, SetAxingScaleCommand_CanExecute);
                }
                return _SetAxingScaleCommand;
            }
        }

        /// <summary>
        /// The link flag is saved, set to true for the SetAxisScale call and then restored, with
        /// the frequency axis hidden. An exception is logged and not rethrown.
        /// </summary>
        void SetAxingScaleCommand_Execute(object obj)
        {
            try
            {
                SetAxisScaleParameter par = new SetAxisScaleParameter { ShowFrequencyAxis = false};

                var backupL2P = this.SpectralColorMapVM.LinkToHistogramEProfilo;
                this.SpectralColorMapVM.LinkToHistogramEProfilo = true;

                this.SetAxisScale(par);

                this.SpectralColorMapVM.LinkToHistogramEProfilo = backupL2P;
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
        }
        bool SetAxingScaleCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// The axis event is raised only when RaiseAxisSettings returns non-null settings.
        /// </summary>
        public override void SetAxisScale(SetAxisScaleParameter par)
        {
            var settings = RaiseAxisSettings(par);
            if (settings != null)
            {
                RaiseSetAxisEvent(settings);
            }
        }

        /// <summary>
        /// Passes this instance to CloseAction; with no action set, nothing happens.
        /// </summary>
        internal void Close()
        {
            CloseAction?.Invoke(this);
        }

        public Action<IsolationPlotVM>? CloseAction { get; set; }
    }
}
