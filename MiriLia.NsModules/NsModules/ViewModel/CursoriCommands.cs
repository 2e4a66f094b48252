using System;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Commands of the cursor tab: a cursor whose position is changed in the tab is put back on
    /// the plots that show it (each plot control listens to RiposizionaCursoreAction).
    /// </summary>
    public class CursoriCommands
    {
        public event Action<CursorBase> RiposizionaCursoreAction;

        /// <summary>Asks the plots to put cursor at its new position.</summary>
        public void RiposizionaCursore(CursorBase cursor)
        {
            RiposizionaCursoreAction?.Invoke(cursor);
        }
    }
}
