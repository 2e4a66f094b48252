/*
 * Lists a source's levels as formatted key/value strings and exports them to Excel or JSON. The
 * constructor turns every non-null value into display text. The JSON export proposes a file name,
 * or the last JSON file used, and remembers the chosen path. It writes the list and reports
 * success or failure to the user.
 */
using MiriLia.NsModules.Configurazione;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;

namespace MiriLia.NsModules.ViewModel
{
    public class ReportLivelliSorgenteVM : ViewModelBase
    {
        private MainWindowViewModel _mainVM;

        private Db.ReportLivelliSorgente _rls;
        private RelayCommand _exportToExcelCommand;
        private RelayCommand _exportToJsonCommand;
        private List<KeyValuePair<string, string>> _livelli = new List<KeyValuePair<string, string>>();
        private string _header = string.Empty;

        public ReportLivelliSorgenteVM(MainWindowViewModel mainVM, Db.ReportLivelliSorgente rls)
        {
            _mainVM = mainVM;
            _rls = rls;

            foreach (var l in rls.Livelli)
            {
                // Null values are dropped, so they produce no row. If every value is null, Header
                // stays empty.
                if (l.Value != null)
                {
                    string val = l.Value.ToString();
                    // Doubles get one decimal with culture group separators, for example 1234.56
                    // becomes "1,234.6" in en-US. Dates use day/month/year with milliseconds after
                    // a comma.
                    if (l.Value is double d) val = d.ToString("N1");
                    if (l.Value is DateTime dt) val = dt.ToString("dd/MM/yyyy HH:mm:ss,fff");
                    // The "hh" pattern omits the days component, so a span of one day and two
                    // hours shows as "02:00:00".
                    if (l.Value is TimeSpan ts) val = ts.ToString("hh\\:mm\\:ss");

                    Livelli.Add(new KeyValuePair<string, string>(l.Key, val));
                    // This runs on every non-null row but always gives the same value. The report
                    // object itself fills the format placeholder.
                    Header = string.Format(Utility.LoadString("ReportLivelliSorgenteHeader"), rls);
                }
            }
        }

        public List<KeyValuePair<string, string>> Livelli { get { return _livelli; } set { _livelli = value; OnPropertyChanged(nameof(Livelli)); } }

        public string Header { get { return _header; } set { _header = value; OnPropertyChanged(nameof(Header)); } }

        public RelayCommand ExportToExcelCommand
        {
            get
            {
                if (_exportToExcelCommand == null)
                {
                    _exportToExcelCommand = new RelayCommand(x =>
                    {
                        ExportToExcelCommand_Execute(x);
                    }, x =>
                    {
                        return ExportToExcelCommand_CanExecute(x);
                    });
                }
                return _exportToExcelCommand;
            }
        }

        private void ExportToExcelCommand_Execute(object obj)
        {
            // The export works on the command parameter, not on Livelli. A null or empty returned
            // name means nothing was saved, and no message is shown.
            string fileName = Utility.ExportToXls(obj);

            if (!string.IsNullOrEmpty(fileName))
            {
                _mainVM.ShowInfo(string.Format(Utility.LoadString("SaveOnExcelFileInfoMessage"), fileName));
            }
        }

        private bool ExportToExcelCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand ExportToJsonCommand
        {
            get
            {
                if (_exportToJsonCommand == null)
                {
                    _exportToJsonCommand = new RelayCommand(x =>
                    {
                        ExportToJsonCommand_Execute(x);
                    }, x =>
                    {
                        return ExportToJsonCommand_CanExecute(x);
                    });
                }
                return _exportToJsonCommand;
            }
        }

        private void ExportToJsonCommand_Execute(object obj)
        {
            try
            {
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The default location is the executable's folder, and the default name is project
                // name, underscore, report name, then ".json". Both are replaced by the last used
                // JSON file when one is recorded.
                var name = _mainVM.CurrentProject.Name + "_" + _rls.Name + ".json";

                var ufn = Configurator.Instance.GetLastUsedFile(SaveFileNameType.JsonFile);
                if (ufn != null)
                {
                    dir = ufn.Dir;
                    name = ufn.Name;
                }

                var path = Utility.GetSaveAsPath(name, dir, Utility.LoadString("FileJsonFilter"));

                if (!string.IsNullOrEmpty(path))
                {
                    _mainVM.ComandiGrafici.WaitCursor(true);

                    // The path is recorded before writing, so it is remembered even if the write
                    // fails.
                    Configurator.Instance.AddLastUsedFile(SaveFileNameType.JsonFile, path);

                    // Json.NET writes each KeyValuePair as an object with "Key" and "Value"
                    // properties.
                    string plotJsonData = JsonConvert.SerializeObject(Livelli);

                    System.IO.File.WriteAllText(path, plotJsonData);
                    _mainVM.ShowInfo(string.Format(Utility.LoadString("SaveOnExcelFileInfoMessage"), path));
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);

                // Any failure is logged. The user is told where the log repository is.
                _mainVM.ShowInfo(string.Format(Utility.LoadString("ExportFailedMessage"), Environment.NewLine, BaseLogged.log.Logger.Repository));
            }
            finally
            {
                // This runs on every exit, including when the dialog is cancelled and the wait
                // cursor was never turned on.
                _mainVM.ComandiGrafici.WaitCursor(false);
            }
        }

        private bool ExportToJsonCommand_CanExecute(object obj)
        {
            return true;
        }
    }
}
