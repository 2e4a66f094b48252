using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Threading;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Main view model of the environmental noise program; NsIsolation's main view model derives
    /// from it. It holds what the screens share: the busy state, the messages to the user, the
    /// selected tree element.
    /// </summary>
    public partial class MainWindowViewModel : MainVMBase, ResourceDictionaries.Interface.INoiseStudioParent
    {
        private bool _isBusy;
        private string _busyMessage = ResourceDictionaries.Utility.LoadString("BusyMessageDef");
        private string _infoMessage;
        private object _infoContent;
        private object _selectedItem;
        private DispatcherTimer _infoTimer;

        public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged("IsBusy"); } }

        public string BusyMessage { get => _busyMessage; set { _busyMessage = value; OnPropertyChanged("BusyMessage"); } }

        /// <summary>The message shown to the user, empty when none.</summary>
        public string InfoMessage { get => _infoMessage; private set { _infoMessage = value; OnPropertyChanged("InfoMessage"); OnPropertyChanged("IsInfoVisible"); } }

        /// <summary>What is shown with the message (e.g. an image), or null.</summary>
        public object InfoContent { get => _infoContent; private set { _infoContent = value; OnPropertyChanged("InfoContent"); } }

        public bool IsInfoVisible => !string.IsNullOrEmpty(InfoMessage);

        /// <summary>The element selected in the project tree (project, document, measurement...).</summary>
        public object SelectedItem { get => _selectedItem; set { _selectedItem = value; OnPropertyChanged("SelectedItem"); } }

        /// <summary>Asks the user for measurements from the cloud (set by the project tree).</summary>
        public Func<ConcurrentDictionary<string, Dl5>> GetMisurazioni { get; set; }

        /// <summary>The sessions downloaded become documents of the current project, which is stored and drawn again in the tree.</summary>
        public void AggiungiSessioni(ConcurrentDictionary<string, Dl5> sessioni)
        {
            CurrentProject.AddDocuments(sessioni);
            SalvaProgetto();
            TabRisultati.ComandiMisure.RefreshProject?.Invoke();
        }

        /// <summary>Set when the tree's import dialog (whose parent this is) closed on a .dl5 file to upload: its sessions, once downloaded, arrive in Dl5ToLoad.</summary>
        public bool AttesaDl5 { get; set; }

        /// <summary>The sessions the import dialog downloaded; after an upload (AttesaDl5) they become documents of the current project.</summary>
        public System.Collections.ObjectModel.ObservableCollection<Dl5> Dl5ToLoad
        {
            get => _dl5ToLoad;
            set
            {
                _dl5ToLoad = value;
                if (AttesaDl5)
                {
                    AttesaDl5 = false;
                    AggiungiSessioni(new(value.Select(d => KeyValuePair.Create(d.id, d))));
                }
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<Dl5> _dl5ToLoad = new();

        /// <summary>Shows message (and content) to the user for duration seconds.</summary>
        public void ShowInfo(string message, object content = null, int duration = 5)
        {
            InfoMessage = message;
            InfoContent = content;
            _infoTimer?.Stop();
            _infoTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(duration) };
            _infoTimer.Tick += (s, e) =>
            {
                _infoTimer.Stop();
                InfoMessage = string.Empty;
                InfoContent = null;
            };
            _infoTimer.Start();
        }

        /// <summary>Asks the user to confirm message; true when the user answers yes.</summary>
        public bool ShowConfirm(string message)
        {
            return MessageBox.Show(Application.Current?.MainWindow, message, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
