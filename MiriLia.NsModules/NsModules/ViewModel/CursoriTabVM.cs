using System;
using System.Collections.ObjectModel;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The cursor tab: the cursors of the analysis window open.</summary>
    public partial class CursoriTabVM : ViewModelBase
    {
        private ObservableCollection<NsCursor> _cursori = new ObservableCollection<NsCursor>();

        public CursoriTabVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
        }

        public MainWindowViewModel MainVM { get; }

        private DateTime _cursorV0DT = DateTime.MinValue;
        private DateTime _cursorV1DT = DateTime.MinValue;
        private IntervalloDateTime _cursorRange = new IntervalloDateTime { Start = DateTime.MinValue, End = DateTime.MinValue };

        /// <summary>The commands of the cursors (a cursor changed here is put back on the plots).</summary>
        public CursoriCommands ComandiCursori { get; } = new CursoriCommands();

        /// <summary>Time of vertical cursor 0 on the time plots (DateTime.MinValue while it is not placed).</summary>
        public DateTime CursorV0DT { get => _cursorV0DT; set { _cursorV0DT = value; OnPropertyChanged(nameof(CursorV0DT)); AggiornaRange(); } }

        /// <summary>Time of vertical cursor 1 on the time plots (DateTime.MinValue while it is not placed).</summary>
        public DateTime CursorV1DT { get => _cursorV1DT; set { _cursorV1DT = value; OnPropertyChanged(nameof(CursorV1DT)); AggiornaRange(); } }

        /// <summary>The interval between vertical cursors 0 and 1, once both are placed.</summary>
        public IntervalloDateTime CursorRange { get => _cursorRange; set { _cursorRange = value; OnPropertyChanged(nameof(CursorRange)); } }

        private void AggiornaRange()
        {
            if (_cursorV0DT > DateTime.MinValue && _cursorV1DT > DateTime.MinValue)
                CursorRange = new IntervalloDateTime(_cursorV0DT < _cursorV1DT ? _cursorV0DT : _cursorV1DT, _cursorV0DT < _cursorV1DT ? _cursorV1DT : _cursorV0DT);
        }

        public ObservableCollection<NsCursor> Cursori { get => _cursori; set { _cursori = value; OnPropertyChanged(nameof(Cursori)); VerticalNsCursors = new ObservableCollection<NsCursor>(System.Linq.Enumerable.Where(value, c => c.Type != Db.CursorType.Orizzontale)); } }

        /// <summary>The vertical (time, frequency) cursors among Cursori.</summary>
        public ObservableCollection<NsCursor> VerticalNsCursors { get => _verticalNsCursors; set { _verticalNsCursors = value; OnPropertyChanged(nameof(VerticalNsCursors)); } }
        private ObservableCollection<NsCursor> _verticalNsCursors = new ObservableCollection<NsCursor>();

        /// <summary>Takes the cursor off the tab.</summary>
        public void RemoveCursor(NsCursor cursor)
        {
            Cursori.Remove(cursor);
            VerticalNsCursors.Remove(cursor);
        }

        /// <summary>The last analysis window has closed: no cursors are left to show.</summary>
        public void CloseVista()
        {
            Cursori = new ObservableCollection<NsCursor>();
        }

        /// <summary>Set by the view that holds the plots: puts a cursor whose value is set in the tab on them (the flag: while dragging).</summary>
        public Action<NsCursor, bool> SetCursorValue { get; set; }

        /// <summary>
        /// Vertical cursor id was dragged on a plot: each cursor of the tab with that id takes the X
        /// of the point it was left on (PlotCommands.VCursorPositions), and moves with it the same
        /// cursor on the other plots.
        /// </summary>
        public void SincronizzaCursoriVerticali(int id)
        {
            if (MainVM?.ComandiGrafici.VCursorPositions.TryGetValue(id, out var posizione) == true && posizione.Points.Count > posizione.PointPrecisionX)
                foreach (var cursore in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Cursori, c => c.Id == id && c.Type != Db.CursorType.Orizzontale)))
                    cursore.PositionXD = posizione.Points[posizione.PointPrecisionX].pointX;
        }

        /// <summary>Adds a cursor of a plot to the tab (of the view vistaId); returns it as the tab shows it.</summary>
        public NsCursor AddCursor(Db.CursorBase cursor, string vistaId)
        {
            var nsCursor = new NsCursor(cursor, MainVM, false);
            Cursori.Add(nsCursor);
            if (cursor.Type != Db.CursorType.Orizzontale)
                VerticalNsCursors.Add(nsCursor);
            return nsCursor;
        }
    }
}
