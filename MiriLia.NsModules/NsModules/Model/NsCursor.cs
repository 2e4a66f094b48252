using System;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    /// <summary>A cursor of a plot as the cursor tab shows it: the stored cursor and the main view model it acts on.</summary>
    public class NsCursor : ViewModelBase
    {
        protected MainWindowViewModel _mainVM;

        public NsCursor(CursorBase cursor, MainWindowViewModel mainVM, bool selezionato)
        {
            Internal = cursor;
            _mainVM = mainVM;
            Selezionato = selezionato;
            if (cursor is Cursor c && c.Position.HasValue)
                _positionXD = c.Position.Value.ToOADate();
            else if (cursor is CursorFrequency f)
                _positionXD = f.PositionXD;
        }

        private double _positionXD;

        public CursorBase Internal { get; }

        public int Id => Internal.Id;

        public string Name => Internal.Name;

        public CursorType Type => Internal.Type;

        /// <summary>True while the cursor is the one selected in the cursor tab.</summary>
        public bool Selezionato { get; set; }

        /// <summary>Where the cursor stands on the x axis: an OLE date on a time axis, a frequency on a spectrum.</summary>
        public virtual double PositionXD { get => _positionXD; set { _positionXD = value; OnPropertyChanged(nameof(PositionXD)); _mainVM?.TabCursori?.SetCursorValue?.Invoke(this, false); } }

        /// <summary>PositionXD as a time.</summary>
        public DateTime PositionXDT { get => DateTime.FromOADate(PositionXD); set => PositionXD = value.ToOADate(); }

        /// <summary>The values read under the cursor, by parameter, as the cursor tab and the tooltips show them.</summary>
        public System.Collections.ObjectModel.ObservableCollection<CursorPosition> PositionsY { get; set; } = new System.Collections.ObjectModel.ObservableCollection<CursorPosition>();

        /// <summary>Format in which the cursor tab shows the cursor's position.</summary>
        public string Mask { get; set; }

        /// <summary>
        /// Puts the cursor at x (an OLE date on a time cursor, whose stored time follows) and sets
        /// the value of parameter name read under it to y.
        /// </summary>
        public void SetCursorPosition(double x, double y, CursorType type, string name)
        {
            PositionXD = x;
            if (type == CursorType.Time && Internal is Cursor c)
                c.Position = DateTime.FromOADate(x);
            var valore = System.Linq.Enumerable.FirstOrDefault(PositionsY, p => p.ParameterName == name);
            if (valore == null)
                PositionsY.Add(new CursorPosition(name, y));
            else
                valore.ParameterValue = y;
            OnPropertyChanged(nameof(PositionsY));
        }

        /// <summary>The band (Hz) a frequency cursor stands at, with its index among the bands; null on the other cursors.</summary>
        public System.Collections.Generic.KeyValuePair<double, int>? SelectedBand => Internal is CursorFrequency f ? new System.Collections.Generic.KeyValuePair<double, int>(PositionXD, f.Index) : null;
    }
}
