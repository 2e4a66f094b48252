using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Commands of the plots that the main view model hands to every screen: the wait cursor and
    /// the values read under the plots' cursors, which the cursor tab shows.
    /// </summary>
    public partial class PlotCommands : ViewModelBase
    {
        protected readonly MainWindowViewModel _mainVM;

        public PlotCommands(MainWindowViewModel mainVm)
        {
            _mainVM = mainVm;
        }

        /// <summary>What shows or hides the cursors of each analysis window (by the window's id).</summary>
        public Dictionary<string, Action> ShowHideCursorAction { get; } = new();

        /// <summary>Points read under each vertical cursor (by cursor key) and the one it stands on.</summary>
        public Dictionary<int, (List<GraphicPoint> Points, int PointPrecisionX)> VCursorPositions { get; } = new();

        /// <summary>Value under each horizontal cursor (by cursor key).</summary>
        public Dictionary<int, double> HCursorPositions { get; } = new();

        /// <summary>The plot whose cursor moved last.</summary>
        public PlotVM CursorPlot { get; private set; }

        /// <summary>
        /// Shows (true) or takes away (false) the wait cursor; returns whether it was shown before,
        /// so the caller can put it back as it was.
        /// </summary>
        public bool? WaitCursor(bool? wait)
        {
            var before = false;
            void Imposta()
            {
                before = Mouse.OverrideCursor == Cursors.Wait;
                Mouse.OverrideCursor = wait == true ? Cursors.Wait : null;
            }
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                Imposta();
            else
                dispatcher.Invoke(Imposta);
            return before;
        }

        /// <summary>
        /// Keeps the points found under vertical cursor key (points[pointPrecisionX] is the one
        /// the cursor stands on) for the cursor tab.
        /// </summary>
        public virtual void SetVCursorPosition(List<GraphicPoint> points, int pointPrecisionX, bool isVertical, int key, bool isModified = true, bool isDate = false, bool isFrequency = false, PlotVM? plot = null, TreeViewItemType vistaType = TreeViewItemType.Generic)
        {
            VCursorPositions[key] = (points, pointPrecisionX);
            CursorPlot = plot ?? _mainVM?.Plot;
            // On a time plot (X in OLE Automation dates) cursors 0 and 1 give the cursor tab its times.
            if (isDate && points.Count > pointPrecisionX && _mainVM?.TabCursori != null)
            {
                if (key == 0)
                    _mainVM.TabCursori.CursorV0DT = System.DateTime.FromOADate(points[pointPrecisionX].pointX);
                else if (key == 1)
                    _mainVM.TabCursori.CursorV1DT = System.DateTime.FromOADate(points[pointPrecisionX].pointX);
            }
            OnPropertyChanged(nameof(VCursorPositions));
        }

        /// <summary>Keeps the value y under horizontal cursor key for the cursor tab.</summary>
        public virtual void SetHCursorPosition(int pointPrecisionY, double y, bool isVertical, int key, string vistaId = "", bool isModified = true)
        {
            HCursorPositions[key] = y;
            OnPropertyChanged(nameof(HCursorPositions));
        }
    }
}
