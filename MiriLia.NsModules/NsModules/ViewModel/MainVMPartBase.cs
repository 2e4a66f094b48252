/*
 * Base for view-model parts tied to the main window view model. The constructor takes a fresh Id,
 * the selected document, a vista and the current project id from the main VM. MeasureDoc is
 * write-once. Its first assignment calls OnSetMeasureDoc, which by default rebuilds Title from the
 * measure's fields. IsTabAttivo tells whether a plot id belongs to a given vista or, without one,
 * to the main VM's active vista.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Extensions;

namespace MiriLia.NsModules.ViewModel
{
    public class MainVMPartBase : ViewModelBase
    {
        protected NsVista? _vista;
        public string Id { get; private set; } = string.Empty;
        protected MeasureDoc? _measureDoc;
        public string ProjectId { get; set; } = string.Empty;
        protected ModulesEnum _module = ModulesEnum.undefined;
        /// <summary>
        /// Parameterless construction leaves Id and ProjectId empty and MainVM, Document and the
        /// vista null.
        /// </summary>
        public MainVMPartBase() { }

        public MainVMPartBase(MainWindowViewModel? mainVM)
        {
            MainVM = mainVM;
            // A new GUID string is assigned even when mainVM is null, so each instance built this
            // way has its own Id.
            Id = Guid.NewGuid().ToString();
            if (mainVM != null)
            {
                Document = mainVM.SelectedDocument;

                // The selected measurement's project vista wins; otherwise VistaAttiva2 is used,
                // and the cast yields null if it is not an NsVista.
                _vista = mainVM.MisuraSelected?.Project?.CurrentVista ?? mainVM.VistaAttiva2 as NsVista;
                if (mainVM.CurrentProject != null)
                {
                    ProjectId = mainVM.CurrentProject.Id;
                }
            }
        }
        /// <summary>
        /// Riferimento al viewmodel principale
        /// </summary>
        public virtual MainWindowViewModel? MainVM { get; set; }
        /// <summary>
        /// Documento a cui il viewmodel è collegato
        /// </summary>
        public NsDocument? Document { get; set; }

        public IPlotter? ScottPlott { get; set; }
        private string _title = string.Empty;
        public string Title { get => _title; set
            {
                // 10-03-2025 il messaggio seguente lo faccio comparire sempre, mentre in realtà dovrebbe apparire solo quando il messaggio che si vuole tracciare è particolare
                log.Debug("SetTitle - Begin - " + GetType().Name);
                _title = value;
                OnPropertyChanged();
                log.Debug("SetTitle - End - " + _title);
            }
        }
        public MeasureDoc? MeasureDoc { get => _measureDoc; set
            {
                // While no document is stored, any assignment, null included, is kept and
                // OnSetMeasureDoc runs; once a non-null document is set, later assignments are
                // ignored.
                if (_measureDoc == null)
                {
                    _measureDoc = value;
                    OnSetMeasureDoc();
                }
            } 
        }
        protected virtual void OnSetMeasureDoc()
        {
            SetTitle();
        }
        internal bool IsTabAttivo(string plotId, NsVistaBase? vista = null)
        {
            if (vista == null)
            {
                // With no vista passed, the main VM's active vista is checked; a null MainVM or
                // active vista gives false.
                return MainVM?.VistaAttiva2?.PlotId.Contains(plotId) ?? false;
            }
            else
            {
                return vista.PlotId.Contains(plotId);
            }
            
        }
        protected virtual void SetTitle()
        {
            if (MeasureDoc != null)
            {
                // For Label() "A", CloudLabel "B", parameter "Leq" and period 60 the title is "A/B
                // - Leq - 60". An empty parameter or a period of 0 drops that part, and the
                // minimal spectrum series appends " - Lf(min) ".
                Title = MeasureDoc.Label() + "/" + MeasureDoc.CloudLabel + (string.IsNullOrEmpty(MeasureDoc.parameter) ? "" : " - " + MeasureDoc.parameter) + (MeasureDoc.period > 0 ? " - " + MeasureDoc.period : "") + (MeasureDoc.measureId == TimeSerie.NAME_SERIE_MINIMALSPECTRE ? " - Lf(min) " : "");
            }
        }
    }
}
