/*
 * Backs the About view: the constructor reads the entry assembly's name and version, builds the
 * info text and license expiry, lists two licensed modules, loads the report template catalogue
 * from the server and creates the license manager. One command works in two stages keyed on
 * VersioniCaricate: the first run fetches the version list and renders it through Handlebars
 * templates into NuoveVersioni, and later runs download the update zip, extract it into the
 * install folder, start the updater and shut the application down. A second command saves a chosen
 * report template into an "export" folder. ReportTemplateItem loads its image and icon and sets
 * its date badges as JSON deserialization sets its properties.
 */
#region Using directives

using HandlebarsDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using Telerik.Windows.Data;
using Telerik.Windows.Media.Imaging;
using MiriLia.NsUtility;
using System.Net.Http.Json;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using MiriLia.NsModules.Db;
using System.Diagnostics;
using System.IO.Compression;
using MiriLia.NsModules.Options;
using System.Security.Cryptography.X509Certificates;
using Mirilia.RavenDb;
using MiriLia.NsEnvironment.ViewModel;

#endregion

namespace MiriLia.NsModules.ViewModel
{
    public class AboutVM : MiriLia.NsUtility.ViewModelBase
    {
        #region Private Fields
        /// <summary>
        /// One version entry of the update JSON, and the model passed to the update template;
        /// BugsTitle and FeaturesTitle have no setter, so they are never filled from JSON and
        /// always return the localized headings.
        /// </summary>
        private class DescrizioneTask
        {
            public string version { get; set; } = string.Empty;
            public string BugsTitle
            {
                get
                {
                    return ResourceDictionaries.Utility.LoadString("VersioneAnomalieTitle");
                }
            }
            public string FeaturesTitle
            {
                get
                {
                    return ResourceDictionaries.Utility.LoadString("VersioneFeaturesTitle");
                }
            }
            /// <summary>
            /// Empty arrays by default, so a version whose JSON omits bugs or features still gives
            /// the template an empty list rather than null.
            /// </summary>
            public Task[] bugs { get; set; } = new Task[0];
            public Task[] features { get; set; } = new Task[0];

        }

        /// <summary>
        /// Inside AboutVM this nested class hides System.Threading.Tasks.Task, which is why
        /// DownloadUpdate writes the threading type with its full namespace.
        /// </summary>
        private class Task
        {
            public string title { get; set; } = string.Empty;
            public string description { get; set; } = string.Empty;
        }
        /// <summary>
        /// Root of the version JSON; a null or empty versioni array is treated as "no updates
        /// available".
        /// </summary>
        private class Versioni
        {
            public DescrizioneTask[] versioni { get; set; } = new DescrizioneTask[0];
        }
        private MainWindowViewModel _mainVM;
        string _version = "";
        string _versione = string.Empty;
        private string _expirationDate = string.Empty;
        /// <summary>
        /// MaxValue stands for "no expiry" and is replaced only when the license carries a real
        /// expiration date.
        /// </summary>
        private DateTime _expirationDateLic = DateTime.MaxValue;
        private List<ModuloAttivabile>? _moduliAttivabili = new List<ModuloAttivabile>();
        string _nuoveVersioni = string.Empty;
        /// <summary>
        /// Both flags are set only for administrators in the no-update branch of
        /// LoadAvailableUpdates; DownloadUpdate reads them to choose the download channel.
        /// </summary>
        bool _downloadForAdmin;
        bool _downloadPreRelease;
        #endregion Private Fields

        #region Constructors 
        /// <summary>
        /// All setup runs only when the entry assembly name can be read; otherwise the texts stay
        /// empty, the module and template lists stay empty and LicenseManager stays null.
        /// </summary>
        public AboutVM(MainWindowViewModel mainVM)
        {
            _mainVM = mainVM;
            AssemblyName? name = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
            if (name != null)
            {
                _version = name.Version?.ToString()??string.Empty;
                Versione = name.Name + Environment.NewLine + ResourceDictionaries.Utility.LoadString("AboutVersionExeLabel") +
                    ": " + _version + Environment.NewLine + ResourceDictionaries.Utility.LoadString("AboutVersionAppLabel") +
                    ": " + ProjectInfo.Version + Environment.NewLine + ResourceDictionaries.Utility.LoadString("AboutVersionProduttore") +
                    ": Galdetix Italy s.r.l" + Environment.NewLine + "Copyright © Galdetix Italy 2024 - 2025";
                string expirationDate = ResourceDictionaries.Utility.LoadString("AboutExpiredDateNever");
                // DateTime.MinValue on the license means no expiry, so the "never" text and the
                // MaxValue default are kept.
                if (_mainVM.License.License.ExpirationDate != DateTime.MinValue)
                {
                    expirationDate = _mainVM.License.License.ExpirationDate.ToString(ResourceDictionaries.Utility.LoadString("StringFormatTimeDate"));
                    ExpirationDateLic = _mainVM.License.License.ExpirationDate;
                }
                ExpirationDate = ResourceDictionaries.Utility.LoadString("AboutExpiredDate") + ": " + expirationDate;
                // Each module row takes its enabled flag and expiry from the license; the second
                // row uses Ns3Expiration as its date.
                ModuliAttivabili.Add(new ModuloAttivabile()
                {
                    Codice = "NS-ENS",
                    Name = ResourceDictionaries.Utility.LoadString("RumoreAmbientaleName"),
                    Enabled = _mainVM.License.License.EnabledModules.Ens,
                    DataScadenza = _mainVM.License.License.EnabledModules.EnsExpiration
                });

                ModuliAttivabili.Add(new ModuloAttivabile()
                {
                    Codice = "NS-SIS",
                    Name = ResourceDictionaries.Utility.LoadString("IsolamentoAcusticoName"),
                    Enabled = _mainVM.License.License.EnabledModules.Sis,
                    DataScadenza = _mainVM.License.License.EnabledModules.Ns3Expiration
                });


                // Runs a blocking HTTP request during construction; a failure is only logged and
                // leaves ReportTemplates empty.
                SetTemplateReports();
                LicenseManager = new LicenseManagerVM(
                    mainVM.License.LoggedUser.CloudServer,
                    mainVM.License.LoggedUser.EMail,
                    mainVM);
            }
        }

        #endregion Constructors 
        #region Properties 
        public string Versione
        {
            get { return _versione; }
            set
            {
              _versione = value;
              OnPropertyChanged("Versione");
            }
        }

        public string ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
              _expirationDate = value;
              OnPropertyChanged("ExpirationDate");
            }
        }

        public DateTime ExpirationDateLic
        {
            get { return _expirationDateLic; }
            set
            {
                _expirationDateLic = value;
                OnPropertyChanged("ExpirationDateLic");
            }
        }

        public List<ModuloAttivabile>? ModuliAttivabili
        {
            get { return _moduliAttivabili; }
            set
            {
                _moduliAttivabili = value;
                OnPropertyChanged("ModuliAttivabili");
            }
        }

        public string NuoveVersioni
        {
            get { return _nuoveVersioni; }
            set
            {
                _nuoveVersioni = value;
                OnPropertyChanged("NuoveVersioni");
                // ButtonHeader depends on VersioniCaricate, which may not have changed yet at this
                // point, so LoadAvailableUpdates raises this notification again once the flag is
                // set.
                OnPropertyChanged("ButtonHeader");
            }
        }

        /// <summary>
        /// The caption follows the two stages of the command: "load updates" until versions are
        /// loaded, then "download update".
        /// </summary>
        public string ButtonHeader
        {
            get
            {
                if (!VersioniCaricate)
                    return ResourceDictionaries.Utility.LoadString("LoadAvailableUpdates");

                return ResourceDictionaries.Utility.LoadString("DownloadUpdate");
            }
        }

        /// <summary>
        /// Has no change notification of its own, so anything that sets it must raise ButtonHeader
        /// as well.
        /// </summary>
        protected virtual bool VersioniCaricate { get; set; }
        Telerik.Windows.Data.RadObservableCollection<ReportTemplateItem> _reportTemplates = new Telerik.Windows.Data.RadObservableCollection<ReportTemplateItem>();
        public RadObservableCollection<ReportTemplateItem> ReportTemplates 
        { 
            get => _reportTemplates;
            set
            {
                _reportTemplates= value;
                OnPropertyChanged("ReportTemplates");
            }
        }

        /// <summary>
        /// Null until SetTemplateReports picks the first template, and it stays null when no
        /// template matches the current language.
        /// </summary>
        ReportTemplateItem _selectedReportTemplate;
        public ReportTemplateItem SelectedReportTemplate 
        { 
            get => _selectedReportTemplate;
            set
            {
                _selectedReportTemplate = value;
                OnPropertyChanged("SelectedReportTemplate");
            }
        }

        public LicenseManagerVM LicenseManager { get; set; }
        /// <summary>
        /// Called with the rendered HTML only when at least one newer version was found.
        /// </summary>
        public Action<string>? NuoveVersioniCaricate { get;set; } 
        public Func<bool>? ConfermaDownload { get;set; } 
        #endregion Properties 
        #region Relay Commands
        private RelayCommand? _LoadAvailableUpdatesCommand;
        public RelayCommand LoadAvailableUpdatesCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _LoadAvailableUpdatesCommand ??= new RelayCommand(
                   LoadAvailableUpdatesCommand_Execute,
                   LoadAvailableUpdatesCommand_CanExecute);
            }
        }
        /// <summary>
        /// The same command loads first and downloads on every later run, because VersioniCaricate
        /// only ever becomes true here.
        /// </summary>
        private void LoadAvailableUpdatesCommand_Execute(object obj)
        {
            try
            {
                if (!VersioniCaricate)
                {
                    LoadAvailableUpdates();
                }
                else
                {
                    DownloadUpdate();
                }
            }
            catch (Exception ex)
            {
                log.Error( ex);
            }
        }
        private bool LoadAvailableUpdatesCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Handlebars helper registered as "hrefTemplate": its first argument is the version, so an
        /// argument of 1.5.0 yields href='&lt;UrlBase&gt;Update/Upgrade/upgrade.php?version=1.5.0'.
        /// </summary>
        public object hRefTemplate(Context context, Arguments arguments)
        {
            return $"href='{Configurator.Instance.MainSettings2.UrlBase}Update/Upgrade/upgrade.php?version={arguments[0]}'";
        }

        public RelayCommand DownloadReportTemplateCommand
        {
            get
            {
                return _DownloadReportTemplateCommand ??= new RelayCommand(
                   DownloadReportTemplateCommand_Execute,
                   DownloadReportTemplateCommand_CanExecute);
            }
        }

        private RelayCommand? _DownloadReportTemplateCommand;
        /// <summary>
        /// Acts only when the parameter is a ReportTemplateItem with a FileName; the file is
        /// fetched from UrlBase plus "Templates/" and written into "export" beside the executing
        /// assembly, replacing any file with the same name.
        /// </summary>
        private void DownloadReportTemplateCommand_Execute(object obj)
        {
            log.Debug( "Begin");
            try
            {
                if (obj is ReportTemplateItem report && !string.IsNullOrEmpty(report.FileName))
                {
                    string url = $"{Configurator.Instance.MainSettings2.UrlBase}Templates/{report.FileName}";
                    log.Info( "Download template: " + url);
                    string? exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (!string.IsNullOrEmpty(exeFolder))
                    {
                        string templatesFolder = Path.Combine(exeFolder, "export");
                        if (!Directory.Exists(templatesFolder))
                        {
                            Directory.CreateDirectory(templatesFolder);
                        }

                        string templateFilePath = Path.Combine(templatesFolder, report.FileName);

                        using (var client = new HttpClient())
                        {
                            // Blocks until the download ends; a network error or HTTP error status
                            // goes to the catch below and is only logged, with no message for the
                            // user.
                            var content = client.GetByteArrayAsync(url).Result;
                            File.WriteAllBytes(templateFilePath, content);
                        }
                        // The localized message gets the template title as the first placeholder
                        // and the saved path as the second.
                        _mainVM.ShowInfo(string.Format(ResourceDictionaries.Utility.LoadString("InfoTemplateDownloaded"), report.Title, templateFilePath));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error( ex);
            }

            log.Debug( "End");
        }
        private bool DownloadReportTemplateCommand_CanExecute(object obj)
        {
            return true;
        }
        #endregion Relay Commands
        #region Methods 
        /// <summary>
        /// Asks the server for versions newer than the running exe, in the UI language; a null or
        /// empty reply leaves the state unchanged, so the button still offers to load.
        /// </summary>
        protected virtual async void LoadAvailableUpdates()
        {
            log.Debug( "Begin");
            try
            {
                _mainVM.ComandiGrafici.WaitCursor(true);
                string lang = GetCurrentLanguage();
                string? json = await Facility.GetVersioni(Configurator.Instance.MainSettings2.UrlBase, _version, false,lang );
                if (!string.IsNullOrEmpty(json))
                {
                    Versioni? versioni = JsonConvert.DeserializeObject<Versioni>(json);
                    // Registered before compiling, so the update template can call hrefTemplate.
                    Handlebars.RegisterHelper("hrefTemplate", hRefTemplate);
                    if (versioni?.versioni?.Length>0)
                    {
                        // The template is read by relative path from the process working
                        // directory; a missing file throws and is only logged.
                        HandlebarsTemplate<object, object> templateUpdate = Handlebars.Compile(File.ReadAllText("UpdateVersionTemplate.html"));
                        // Handlebars HTML-escapes double quotes, so the replacements turn
                        // onClick=&quot;go()&quot;> back into onClick="go()">; blank lines become
                        // a break followed by three em-space indents.
                        NuoveVersioni = templateUpdate(versioni).Replace("\n\n","<br>&emsp;&emsp;&emsp;").Replace("onClick=&quot;","onClick=\"").Replace("&quot;>","\">");
                        if (NuoveVersioniCaricate != null)
                            NuoveVersioniCaricate(NuoveVersioni);
                        // Set only after rendering succeeds, so a failed render leaves the next
                        // click still loading.
                        VersioniCaricate = true;
                    }
                    else
                    {
                        // With nothing newer, an administrator still unlocks the download stage on
                        // the admin channel, and pre-release is offered only to one fixed account
                        // email; other users keep the load caption.
                        HandlebarsTemplate<object, object> templateNoUpdate = Handlebars.Compile(File.ReadAllText("UpdatedApplicationTemplate.html"));
                        var context = new
                        {
                            message = ResourceDictionaries.Utility.LoadString("NoUpdatesAvailable"),
                            history = _mainVM.License.LoggedUser.License?.IsAdministrator??false ? ResourceDictionaries.Utility.LoadString("DownloadAllowedToAdmin") : string.Empty
                        };
                        NuoveVersioni = templateNoUpdate(context);
                        if (_mainVM.License.LoggedUser.License?.IsAdministrator??false)
                        {
                            VersioniCaricate = true;
                            _downloadForAdmin = true;
                            _downloadPreRelease = _mainVM.License.LoggedUser.EMail == "preview.tester@mail.example";
                        }
                    }
                    // Refreshes the caption now that VersioniCaricate may have changed.
                    OnPropertyChanged("ButtonHeader");
                }
                    
            }
            catch (Exception ex)
            {
                log.Error( ex);
            }
            finally
            {
                _mainVM.ComandiGrafici.WaitCursor(false);
            }
            log.Debug( "End");
        }

        /// <summary>
        /// Language is an index into LanguageAccepted, and the first two characters are returned,
        /// so "it-IT" becomes "it".
        /// </summary>
        private string GetCurrentLanguage()
        {
            return Configurator.Instance.MainSettings.LanguageAccepted[Configurator.Instance.MainSettings.Language].Substring(0, 2) ?? "";
        }

        /// <summary>
        /// Asks for confirmation first: with a project open, ProjectVM.GentlyClose asks and its
        /// result decides; otherwise a plain confirm, followed by the pre-release question only
        /// when that flag was set.
        /// </summary>
        protected virtual void DownloadUpdate()
        {
            log.Debug( "Begin");
            try
            {
                bool res = false;
                bool preRelease = false;
                if (_mainVM.CurrentProject!=null)
                {
                    res = _mainVM.ProjectVM.GentlyClose(ResourceDictionaries.Utility.LoadString("ConfirmDownload")); 
                }
                else
                {
                    res = _mainVM.ShowConfirm(ResourceDictionaries.Utility.LoadString("ConfirmDownload"));
                    if (_downloadPreRelease)
                    {
                        Log.Debug("Download PreRelease?");
                        preRelease = _mainVM.ShowConfirm(ResourceDictionaries.Utility.LoadString("ConfirmDownloadPreRelease"));
                    }
                }
                if (res)
                {
                    // The download runs on a worker thread, and every UI access inside it goes
                    // through the dispatcher.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // Blocks the worker until the project-saved event is signalled, so
                            // nothing is downloaded or overwritten before that.
                            _mainVM.ProjectVM.EventProjectSaved.WaitOne();
                            HttpClientHandler clientHandler = new HttpClientHandler();

                            // Passing handler to the client
                            using (var client = new HttpClient(clientHandler))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    _mainVM.ComandiGrafici.WaitCursor(true);
                                });
                                string url = $"{Configurator.Instance.MainSettings2.UrlBase}Update/Upgrade/update.php";
                                System.Threading.Tasks.Task<byte[]> contents;
                                if (_downloadForAdmin)
                                {
                                    Log.Debug("Download for admin");
                                    if (preRelease)
                                        url += "?preRelease=1";
                                    else
                                        url += "?forAdmin=1";
                                }
                                else if (_version[0] == '2')
                                {
                                    url += "?beta=1";
                                }
                                log.Info("url: " + url);
                                contents = client.GetByteArrayAsync(url);
                                // The entry assembly path with its extension set to exe, such as
                                // App.dll becoming App.exe, locates the install folder that
                                // receives update.zip.
                                string exe = Assembly.GetEntryAssembly()?.Location??string.Empty;
                                exe = Path.ChangeExtension(exe, "exe");
                                string? dir = Path.GetDirectoryName(exe);
                                if (dir != null)
                                {
                                    string zipPath = Path.Combine(dir, "update.zip");
                                    // Result blocks until the download finishes, so an HTTP
                                    // failure surfaces here and goes to the catch.
                                    File.WriteAllBytes(zipPath, contents.Result);
                                    // Overwrite is true, so existing files in the install folder
                                    // are replaced by the archive contents.
                                    ZipFile.ExtractToDirectory(zipPath, dir, true);
                                    // Access Application.Current.Dispatcher giving back control to the 
                                    // main UI thread after the lengthy operation i.e. the Task.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        // Records the rendered release notes as an update
                                        // notification, then starts NsUpdater.exe from the install
                                        // folder with the literal archive name and the exe file
                                        // name as arguments.
                                        Notifications.AddNotification(new NotificationEntry(NuoveVersioni, DateTime.Now, NotificationType.Update));
                                        ProcessStartInfo info = new ProcessStartInfo()
                                        {
                                            FileName = Path.Combine(dir,"NsUpdater.exe"),
                                        };
                                        info.ArgumentList.Add("upgrade.zip");
                                        info.ArgumentList.Add(Path.GetFileName(exe));
                                        info.CreateNoWindow = true;
                                        Process process = new Process()
                                        {
                                            StartInfo = info
                                        };
                                        process.Start();
                                        // Shuts down only after the updater process has started.
                                        Application.Current.Shutdown();
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            // On failure only the wait cursor is reset, and the application keeps
                            // running.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _mainVM.ComandiGrafici.WaitCursor(false);
                            });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error( ex);
            }
            finally
            {
                // Runs as soon as the background task is queued, not when it ends; the task turns
                // the wait cursor on again once it runs.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _mainVM.ComandiGrafici.WaitCursor(false);
                });
            }
            log.Debug( "End");
        }

        /// <summary>
        /// Fetches ReportTemplate.json from UrlBase plus "Templates/", keeps the entries for the
        /// current language and selects the first; deserializing each entry already runs its
        /// setters, which download images and set badges.
        /// </summary>
        protected virtual void SetTemplateReports()
        {
            log.Debug("Begin");
            string jsonTemplateFile = $"{Configurator.Instance.MainSettings2.UrlBase}Templates/ReportTemplate.json";
            try
            {
                using (var client = new HttpClient())
                {
                    using (Stream stream = client.GetStreamAsync(jsonTemplateFile).Result)
                    {
                        var reader = new StreamReader(stream);
                        string json = reader.ReadToEnd();
                        ReportTemplateItem[]? reports = JsonConvert.DeserializeObject<ReportTemplateItem[]>(json);
                        if (reports != null) 
                        {
                            // Language is compared as an integer with the settings' language
                            // index; matches are appended to the existing collection, which is not
                            // cleared first.
                            foreach (var report in reports.Where(t => t.Language == Configurator.Instance.MainSettings.Language).ToList())
                            {
                                ReportTemplates.Add(report);
                            }
                            SelectedReportTemplate = ReportTemplates.FirstOrDefault();
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            log.Debug("End");
        }
        #endregion Methods
    }

    /// <summary>
    /// Plain row for the module list; DataScadenza stays DateTime.MinValue when it is not set.
    /// </summary>
    public class ModuloAttivabile
    {
        
        public string Name { get; set; } = string.Empty;
        public string Codice { get; set; } = string.Empty;
        public bool Enabled { get; set; } = false;
        public DateTime DataScadenza { get; set; }
    }

    /// <summary>
    /// Filled by Json.NET from the template catalogue, and several setters do work as a side
    /// effect.
    /// </summary>
    public class ReportTemplateItem : MiriLia.NsUtility.ViewModelBase
    {
        string _image =string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Image  {
            get => _image; 
            set 
            {
                // Acts only on a change; an empty name keeps whatever ImageBmp already held.
                if (_image != value) 
                {
                    _image = value;
                    if (!string.IsNullOrEmpty(_image)) 
                    {
                        string url = $"{Configurator.Instance.MainSettings2.UrlBase}Templates/{_image}";
                        try
                        {
                            using (var client = new HttpClient())
                            {
                                // Downloads the image synchronously during deserialization; a
                                // failure is logged and ImageBmp is left unchanged, which is null
                                // for a new item.
                                using (var stream = new MemoryStream(client.GetByteArrayAsync(url).Result))
                                {
                                    ImageBmp = new RadBitmap(stream);
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            log.Error(ex);
                        }
                    }
                }
            }
        }
        private DateTime _lastUpdate;
        public DateTime LastUpdate 
        {
            get => _lastUpdate;
            set
            {
                _lastUpdate = value;
                // True when the last update is less than 60 days old; updated 10 days ago gives
                // true, 90 days ago gives false.
                ViewImageUpdate = DateTime.Now - _lastUpdate < TimeSpan.FromDays(60);
            }
        }
        private DateTime _creationDate;
        public DateTime creationDate 
        {
            get => _creationDate;
            set
            {
                _creationDate = value;
                // Less than 60 days since creation shows the "new" badge, whose setter clears the
                // "updated" badge.
                ViewImageNew = DateTime.Now - _creationDate < TimeSpan.FromDays(60);
            }
        }
        public bool IsNew { get; set; }
        [JsonIgnore]
        public RadBitmap ImageBmp { get; set; }
        private TemplateIcons _icon;
        public TemplateIcons Icon 
        {
            get => _icon; 
            set 
            {
                if (_icon != value)
                {
                    _icon = value;
                    // A new bitmap is built on each change; UriSource has to be set between
                    // BeginInit and EndInit.
                    IconBmp = new BitmapImage();
                    IconBmp.BeginInit();
                    switch (_icon)
                    {
                        case TemplateIcons.word:
                            IconBmp.UriSource = ResourceDictionaries.Utility.GetImageUri("Carica Templare word per Report_24x24.png", false);
                            break;
                        case TemplateIcons.fastReport:
                            IconBmp.UriSource = ResourceDictionaries.Utility.GetImageUri("FastReport_24.png", false);
                            break;
                    }
                    IconBmp.EndInit();
                }
            }
        }
        public BitmapImage IconBmp { get; set; }

        public string FileName { get; set;}
        public int Language { get; set; }
        private bool _viewImageNew;
        [JsonIgnore]
        public bool ViewImageNew { get => _viewImageNew; set
            {
                _viewImageNew = value;
                // Keeps at most one badge shown, but a LastUpdate set after creationDate can turn
                // the "updated" badge back on, so property order in the JSON matters.
                if (_viewImageNew) {
                    ViewImageUpdate = false;
                }
                OnPropertyChanged("ViewImageNew");
            }
        }
        private bool _viewImageUpdate;
        [JsonIgnore]
        public bool ViewImageUpdate
        {
            get => _viewImageUpdate; 
            set
            {
                _viewImageUpdate = value;
                OnPropertyChanged("ViewImageUpdate");
            }
        }
    }
}
