using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the main view model that both programs' screens share: the project, document and measurement selected, the analysis windows open and the cursor tab.</summary>
    public partial class MainWindowViewModel
    {
        private NsProject _currentProject;
        private Misura _misuraSelected;
        private NsDocument _selectedDocument;
        private NsVistaBase _vistaAttiva2;
        private CursoriTabVM _tabCursori;

        /// <summary>The project open (the one of the element selected in the project tree).</summary>
        public NsProject CurrentProject { get => _currentProject; set { _currentProject = value; OnPropertyChanged(nameof(CurrentProject)); } }

        /// <summary>The measurement selected in the project tree, null when none.</summary>
        public Misura MisuraSelected { get => _misuraSelected; set { _misuraSelected = value; OnPropertyChanged(nameof(MisuraSelected)); } }

        /// <summary>The document selected in the project tree, null when none.</summary>
        public NsDocument SelectedDocument { get => _selectedDocument; set { _selectedDocument = value; OnPropertyChanged(nameof(SelectedDocument)); } }

        /// <summary>The analysis windows open.</summary>
        public ObservableCollection<NsVistaBase> TabViste2 { get; } = new ObservableCollection<NsVistaBase>();

        /// <summary>The analysis window active, null when none (the statistics details under the plot follow it).</summary>
        public NsVistaBase VistaAttiva2 { get => _vistaAttiva2; set { _vistaAttiva2 = value; OnPropertyChanged(nameof(VistaAttiva2)); ComandiGrafici.OnPropertyChanged(nameof(PlotCommands.DistribuzioneDettaglioVisibility)); } }

        /// <summary>Set by the main window: closes the pane (by id) of an analysis window and its plots (by id).</summary>
        public Action<string, List<string>> RemoveVista { get; set; }

        /// <summary>The cursor tab (a program may set its own).</summary>
        public CursoriTabVM TabCursori { get => _tabCursori ??= new CursoriTabVM(this); set { _tabCursori = value; OnPropertyChanged(nameof(TabCursori)); } }
    }
}
