using MiriLia.NsUtility;

using System;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Events table bound to the plot cursors and the interval list.
    /// </summary>
    public interface IEventsTable
    {
        void TableRefresh();

        /// <summary>
        /// Inizializza la tabella degli eventi con i valori P e T.
        /// </summary>
        void InitIntervalli();

        /// <summary>
        /// Mediante il pulsante P. Permette di selezionare un intervallo nella tabella degli eventi.
        /// Viene effettuato lo scroll verso il campione selezionato in funzione della posizione dei Cursori
        /// verso l'intervallo ordinato con DateIni del descrittore.
        /// </summary>
        void SelectIntervallo(DateTime position);

        /// <summary>
        /// Selects an interval by its identifier rather than by a time position.
        /// </summary>
        void SelectIntervallo(string id);

        /// <summary>
        /// Moves the selection to the adjacent event in the given direction.
        /// </summary>
        void BrowseEvento(NavigationEnum direction);

        /// <summary>
        /// With zoom true, the default, the plot view is also brought to the selected interval.
        /// </summary>
        void UpdateIntervalloSelected(bool zoom = true);
    }
}
