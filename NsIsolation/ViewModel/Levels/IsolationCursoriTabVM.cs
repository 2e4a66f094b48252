using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Levels
{
    /// <summary>
    /// The cursor tab of NsIsolation: each partition or equipment, source position and analysis tab
    /// keeps its own cursors, shown while that context is the active one.
    /// </summary>
    public class IsolationCursoriTabVM : CursoriTabVM
    {
        private readonly IsolationMainVM _mainVM;
        private readonly Dictionary<string, ObservableCollection<NsCursor>> _contesti = new Dictionary<string, ObservableCollection<NsCursor>>();
        private string _contesto;
        private LevelsInternalTab _tab;

        public IsolationCursoriTabVM(IsolationMainVM mainVM) : base(mainVM)
        {
            _mainVM = mainVM;
        }

        /// <summary>Raised when a cursor is added, for the plots of the active partition to move theirs.</summary>
        public event Action<NsCursor, AnalisiVM> SincronizzaCursori;

        /// <summary>Keeps the cursors of the context left and shows those of the element, position and tab entered.</summary>
        public void SwitchContext(string elementId, string positionId, LevelsInternalTab tab)
        {
            if (_contesto != null)
                _contesti[_contesto] = Cursori;
            _tab = tab;
            _contesto = Chiave(elementId, positionId, tab);
            Cursori = _contesti.TryGetValue(_contesto, out var cursori) ? cursori : new ObservableCollection<NsCursor>();
        }

        /// <summary>Adds a cursor of a plot (of the given kind, over the given bands) to the cursors of the element and position.</summary>
        public void AddCursor(CursorBase cursor, LevelsPlotEnum plot, IList<double> bands, string elementId, string positionId)
        {
            var nsCursor = new NsIsolationCursor(cursor, _mainVM) { LevelType = plot };
            var chiave = Chiave(elementId, positionId, _tab);
            if (chiave == _contesto || _contesto == null)
                Cursori.Add(nsCursor);
            else
            {
                if (!_contesti.ContainsKey(chiave))
                    _contesti[chiave] = new ObservableCollection<NsCursor>();
                _contesti[chiave].Add(nsCursor);
            }
            if (_mainVM.PartitionAttiva != null)
                SincronizzaCursori?.Invoke(nsCursor, _mainVM.PartitionAttiva);
        }

        private static string Chiave(string elementId, string positionId, LevelsInternalTab tab) => $"{elementId}|{positionId}|{tab}";
    }
}
