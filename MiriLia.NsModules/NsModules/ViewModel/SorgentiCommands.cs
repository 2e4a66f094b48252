using System;
using System.Collections.Generic;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Commands of the noise sources that the main view model hands to the screens: the audio
    /// player, the source interval being played, and the search of sources (masks) that the plot
    /// showing the measurement runs. Minimal form written with the plotting layer (owner: ui).
    /// </summary>
    public partial class SorgentiCommands
    {
        public SorgentiCommands(MainWindowViewModel mainVM)
        {
            Player = new AudioPlayerVM(mainVM);
            _mainVM = mainVM;
        }

        public AudioPlayerVM Player { get; }

        /// <summary>The interval of the source being played; the audio cursor stays inside it.</summary>
        public IntervalloDateTime IntervalloAttivo { get; set; }

        /// <summary>Searches sources (or adds a mask) in the plot shown: (main view model, with search parameters, show the threshold, bands, level range, search events).</summary>
        public Action<MainWindowViewModel, bool, bool, IList<double>, Intervallo<double>, bool> RicercaSorgentiAction { get; set; }

        /// <summary>Draws the sources of the active view (by id) over its time span (clearing those drawn before: withClear) in the bar under its colour map.</summary>
        public Action<Dictionary<string, NsSorgente>, IntervalloDateTime, bool> DrawSorgentiAction { get; set; }
    }
}
