using System;
using System.Collections.Generic;
using System.Threading;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.ViewModel.Commands;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// Main view model of NsIsolation, created by IsolationMainWindow: the panes open on the
    /// building's elements, the active one, the caches the analyses share, and the delegates by
    /// which the document host opens its panes.
    /// </summary>
    public partial class IsolationMainVM : MainWindowViewModel
    {
        private bool _showCursorsTab;

        public IsolationMainVM()
        {
            Module = ModulesEnum.NS_ISOLATION;
            ComandiHelp = new HelpCommands(topic => ShowInfo(topic, null, 30));
            Crea();
        }

        /// <summary>Creates what the main view model hands the panes (plot commands, cursor tab).</summary>
        partial void Crea();

        /// <summary>The help of the analysis panes.</summary>
        public HelpCommands ComandiHelp { get; }

        /// <summary>Set by the levels plot once it listens to PartitionAttivaChanged.</summary>
        public ManualResetEvent PartitionAttivaSet { get; } = new ManualResetEvent(false);

        /// <summary>Set when the report's bar plots are drawn; the report preview waits on it, once per plot it takes.</summary>
        public AutoResetEvent BarsDrawn { get; } = new AutoResetEvent(false);

        /// <summary>Set when the index plot is drawn.</summary>
        public ManualResetEvent IndexPlotDrawn { get; } = new ManualResetEvent(false);

        /// <summary>Whether the cursor pane is shown.</summary>
        public bool ShowCursorsTab { get => _showCursorsTab; set { _showCursorsTab = value; OnPropertyChanged(nameof(ShowCursorsTab)); } }

        /// <summary>The kind of view active in the document host.</summary>
        public TreeViewItemType VistaAttivaType { get; set; }

        /// <summary>Time histories read for the reverberation analysis, by document and measure id.</summary>
        public Dictionary<string, TimeHistory> CachedMeasures { get; } = new Dictionary<string, TimeHistory>();

        /// <summary>The decay type found for each time history, by its name.</summary>
        public Dictionary<string, DecayType> CachedDecayType { get; } = new Dictionary<string, DecayType>();

        /// <summary>Set by the document host: the Uid of the pane at a position.</summary>
        public Func<int, string> GetPaneId { get; set; }

        /// <summary>Set by the document host: the position of the pane with a Tag (id or (id, index)), -1 when none.</summary>
        public Func<object, int> GetPanePosition { get; set; }

        /// <summary>Shows a warning to the user.</summary>
        public void ShowWarning(string message, NotificationType type)
        {
            Log.Warn($"{type}: {message}");
            ShowInfo(message);
        }
    }
}
