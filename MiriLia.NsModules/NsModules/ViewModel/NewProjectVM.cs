/*
 * Backs the new-project dialog: it gathers a name, a description, an optional parent project and a
 * list of Dl5 measurement sets, then validates the name and builds the project record. Measurement
 * sets arrive through delegates the view assigns (GetMisurazioni, GetDl5OrDodlFile,
 * GetMisurazioniFromCsv); the commands then add, merge or remove entries in Dl5ToLoad. Local
 * parsing reads non-WAV files first, merging sets that share a name, and only then attaches WAV
 * files to the loaded sets. CanAccept is re-raised after changes to the name or the list so the
 * accept control follows them. Closing the preview stores this object in the settings.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Telerik.Windows.Documents.Spreadsheet.PropertySystem;

namespace MiriLia.NsModules.ViewModel
{
  /// <summary>
  /// Implements IDataErrorInfo so that binding validation of ProjectName shows the message from
  /// Error.
  /// </summary>
  public class NewProjectVM : ViewModelBase, ResourceDictionaries.Interface.INoiseStudioParent, System.ComponentModel.IDataErrorInfo
  {
    private MainWindowViewModel _mainVM;
    /// <summary>
    /// Used only for the name-uniqueness check. It is loaded by its own LoadProjects call, so it is
    /// a separate list from ParentProjects.
    /// </summary>
    private List<NsProject> _existingProjects = new List<NsProject>();

    private bool _duplicaProgetto;
    private string _projectName = string.Empty;
    private string _Descrizione = string.Empty;
    private List<NsProject> _parentProjects = new List<NsProject>();
    private NsProject _ParentProject;
    private ObservableCollection<Dl5> _Dl5ToLoad = new ObservableCollection<Dl5>();
    private ObservableCollection<Dl5> _elementiSelected = new ObservableCollection<Dl5>();
    private string _busyMessage = ResourceDictionaries.Utility.LoadString("BusyMessageDef");
    private bool _isBusy;

    /// <summary>
    /// Leaves MainVM null and both project lists empty; the commands that call MainVM need the
    /// other constructor.
    /// </summary>
    public NewProjectVM()
    {
    }

    /// <summary>
    /// With duplicando set, the parent is looked up by Id among the loaded projects and is null if
    /// none matches. Duplicate mode is switched on, which lets CanAccept pass with an empty
    /// Dl5ToLoad, and a default description is formatted with the source project's name.
    /// </summary>
    public NewProjectVM(MainWindowViewModel mainVM, NsProject? duplicando)
    {
      _mainVM = mainVM;
      _existingProjects = Model.Analisi.LoadProjects(_mainVM.License.License.EnabledModules.Ens);
      ParentProjects = Model.Analisi.LoadProjects(_mainVM.License.License.EnabledModules.Ens);
      this.EnableLocalParsing = Configurator.Instance.MainSettings2.EnableLocalParsing;
      this.EnableUploadMeasure = Configurator.Instance.MainSettings2.EnableUploadMeasures;
      this.EnableCsvLoadMeasures = Configurator.Instance.MainSettings2.EnableCsvLoadMeasures;

      if (duplicando != null)
      {
        ParentProject = this.ParentProjects.FirstOrDefault(p => p.Id == duplicando.Id);
        DuplicaProgetto = true;
        Descrizione = string.Format(ResourceDictionaries.Utility.LoadString("DefaultDescrizioneDuplicato"), duplicando.Name);
      }
      // The handler is attached only to the collection present now, so assigning a new collection
      // through the Dl5ToLoad setter leaves the new one without it.
      Dl5ToLoad.CollectionChanged += (s, e) => this.OnPropertyChanged("CanAccept");
    }

    [Newtonsoft.Json.JsonIgnore]
    public MainWindowViewModel MainVM => _mainVM;


    public string LastDl5FolderUsed { get; set; }

    /// <summary>
    /// The three enable flags are copied from the main settings when the window opens. Unlike the
    /// JsonIgnore properties, they have no attribute excluding them from JSON.
    /// </summary>
    public bool EnableLocalParsing { get; set; }

    public bool EnableUploadMeasure { get; set; }

    public bool EnableCsvLoadMeasures { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public bool DuplicaProgetto
    {
      get => _duplicaProgetto;
      set
      {
        _duplicaProgetto = value;
        OnPropertyChanged("DuplicaProgetto");
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string ProjectName
    {
      get => _projectName;
      set
      {
        _projectName = value;
        OnPropertyChanged("ProjectName");
        OnPropertyChanged("CanAccept");
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string Descrizione
    {
      get => _Descrizione;
      set
      {
        _Descrizione = value;
        OnPropertyChanged("Descrizione");
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public List<NsProject> ParentProjects
    {
      get => _parentProjects;
      set
      {
        _parentProjects = value;
        OnPropertyChanged("ParentProjects");
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public NsProject? ParentProject
    {
      get => _ParentProject;
      set
      {
        _ParentProject = value;
        OnPropertyChanged("ParentProject");
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public ObservableCollection<Dl5> Dl5ToLoad
    {
      get => _Dl5ToLoad;
      set
      {
        _Dl5ToLoad = value;
        OnPropertyChanged("Dl5ToLoad");
        OnPropertyChanged("CanAccept");
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public ObservableCollection<Dl5> ElementiSelected
    {
      get => _elementiSelected;
      set
      {
        _elementiSelected = value;
        OnPropertyChanged("ElementiSelected");
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsBusy
    {
      get => _isBusy;
      set
      {
        _isBusy = value;
        OnPropertyChanged("IsBusy");
        // Clearing the busy state always restores the default message, so a custom message must be
        // set again before the next busy period.
        if (!_isBusy)
        {
          this.BusyMessage = ResourceDictionaries.Utility.LoadString("BusyMessageDef");
        }
      }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string BusyMessage
    {
      get => _busyMessage;
      set
      {
        _busyMessage = value;
        OnPropertyChanged("BusyMessage");
      }
    }


    [Newtonsoft.Json.JsonIgnore]
    public bool CanAccept
    {
      // True only with a non-blank name, either duplicate mode or at least one loaded set, and no
      // existing project with the same name, compared ignoring case under the current culture. For
      // example, with an existing project "Site A", typing "site a" gives false.
      get => !string.IsNullOrWhiteSpace(ProjectName) && (DuplicaProgetto || Dl5ToLoad.Count > 0) && _existingProjects.FirstOrDefault(p => p.Name.Equals(ProjectName, StringComparison.CurrentCultureIgnoreCase)) == null;
    }

    /// <summary>
    /// Only ProjectName is validated; every other column returns null, which binding treats as
    /// valid.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        if (columnName == "ProjectName")
        {
          return this.Error;
        }
        return null;
      }
    }

    public string Error
    {
      get
      {
        // Uses the same name rule as CanAccept but ignores the set list, so an empty list shows no
        // error even though accept stays disabled.
        if (string.IsNullOrWhiteSpace(this.ProjectName) || this._existingProjects.Any(p => p.Name.Equals(this.ProjectName, StringComparison.CurrentCultureIgnoreCase)))
          return ResourceDictionaries.Utility.LoadString("ProjectNameValidationMessage");
        return null;
      }
    }


    /// <summary>
    /// Creation and last-change dates are both taken from the clock at build time. The parent is
    /// stored as its Id, or null when no parent is selected.
    /// </summary>
    public Db.Project GetProject()
    {
      return new Db.Project
      {
        DataCreazione = DateTime.Now,
        DataUltimaModifica = DateTime.Now,
        Descrizione = Descrizione,
        Name = ProjectName,
        ParentProject = this.ParentProject?.Id
      };
    }

    /// <summary>
    /// Appends each series of dl5 to old in place and returns old; a series old lacks is taken over
    /// by reference, not copied. Values are concatenated in arrival order, with no sorting or
    /// duplicate removal; the min/max timestamps become those of both.
    /// </summary>
    private Dl5 Dl5Merge(Dl5 old, Dl5 dl5)
    {
      if (dl5.minTimestamp < old.minTimestamp)
        old.minTimestamp = dl5.minTimestamp;
      if (dl5.maxTimestamp > old.maxTimestamp)
        old.maxTimestamp = dl5.maxTimestamp;
      if (dl5.singleMeasures != null)
      {
        // When old lacks a series, dl5's object itself becomes old's, so later merges reassign
        // values on the very object dl5 still holds.
        if (old.singleMeasures != null)
        {
          old.singleMeasures.values = old.singleMeasures.values.Concat(dl5.singleMeasures.values).ToArray();
        }
        else
        {
          old.singleMeasures = dl5.singleMeasures;
        }
      }
      if (dl5.globalMeasures != null)
      {
        if (old.globalMeasures != null)
        {
          old.globalMeasures.values = old.globalMeasures.values.Concat(dl5.globalMeasures.values).ToArray();
        }
        else
        {
          old.globalMeasures = dl5.globalMeasures;
        }
      }
      if (dl5.reportMeasures != null)
      {
        if (old.reportMeasures != null)
        {
          old.reportMeasures.values = old.reportMeasures.values.Concat(dl5.reportMeasures.values).ToArray();
        }
        else
        {
          old.reportMeasures = dl5.reportMeasures;
        }
      }
      if (dl5.Events != null)
      {
        if (old.Events == null)
          old.Events = dl5.Events;
        else
          old.Events.values = old.Events.values.Concat(dl5.Events.values).ToArray();
      }
      if (dl5.octaveMeasures != null)
      {
        if (old.octaveMeasures == null)
          old.octaveMeasures = dl5.octaveMeasures;
        else
          old.octaveMeasures.values = old.octaveMeasures.values.Concat(dl5.octaveMeasures.values).ToArray();
      }
      if (dl5.thirdOctaveMeasures != null)
      {
        if (old.thirdOctaveMeasures == null)
          old.thirdOctaveMeasures = dl5.thirdOctaveMeasures;
        else
          old.thirdOctaveMeasures.values = old.thirdOctaveMeasures.values.Concat(dl5.thirdOctaveMeasures.values).ToArray();
      }
      return old;
    }

    #region RelayCommnad
    private RelayCommand _ImportDl5Command;
    [Newtonsoft.Json.JsonIgnore]
    public RelayCommand ImportDl5Command
    {
      get
      {
        if (_ImportDl5Command == null)
        {
          _ImportDl5Command = new RelayCommand(new Action<object>(ImportDl5Command_Execute), obj => true);
        }

        return _ImportDl5Command;
      }
    }
    /// <summary>
    /// The license tick is stopped while GetMisurazioni(false) runs and is restarted in finally,
    /// even after an error. Sets whose id is already in Dl5ToLoad are skipped, so importing the
    /// same set twice adds it once.
    /// </summary>
    private void ImportDl5Command_Execute(object obj)
    {
      try
      {
        this.MainVM.StopLicenseTick();
        foreach (var dl5 in this.GetMisurazioni(false).Values)
        {
          var jsonSts = Newtonsoft.Json.JsonConvert.SerializeObject(dl5.SoundTimeSeries);
          if (this.Dl5ToLoad.FirstOrDefault(d => d.id == dl5.id) == null)
          {
            Dl5ToLoad.Add(dl5);
            this.OnPropertyChanged("CanAccept");
          }
        }
      }
      catch (Exception ex)
      {
        BaseLogged.log.Error(ex);
      }
      finally
      {
        this.MainVM.StartLicenseTick();
      }
    }
    #endregion

    [Newtonsoft.Json.JsonIgnore]
    public Func<string, string> GetDl5File { get; set; }

    #region RelayCommandImportDl5FromFile
    private RelayCommand _importDl5FromFileCommand;
    [Newtonsoft.Json.JsonIgnore]
    public RelayCommand ImportDl5FromFileCommand
    {
      get
      {
        if (_importDl5FromFileCommand == null)
        {
          _importDl5FromFileCommand = new RelayCommand(new Action<object>(ImportDl5FromFileCommand_Execute), obj => true);
        }
        return _importDl5FromFileCommand;
      }
    }
    /// <summary>
    /// Calls GetMisurazioni with true and adds every returned set without the id check done by
    /// ImportDl5Command, so repeating the import adds the same sets again. On an error it logs, and
    /// sets added before the failure stay in the list.
    /// </summary>
    private void ImportDl5FromFileCommand_Execute(object obj)
    {
      BaseLogged.log.Debug("Begin");
      try
      {
        var dl5s = this.GetMisurazioni(true);
        foreach (var dl5 in dl5s.Values)
        {
          Dl5ToLoad.Add(dl5);
          this.OnPropertyChanged("CanAccept");
        }
      }
      catch (Exception ex)
      {
        BaseLogged.log.Error(ex);
      }
      BaseLogged.log.Debug("End");
    }
    #endregion

    #region RelayCommandRemoveDl5Command
    private RelayCommand _RemoveDl5Command;
    [Newtonsoft.Json.JsonIgnore]
    public RelayCommand RemoveDl5Command
    {
      get
      {
        if (_RemoveDl5Command == null)
        {
          _RemoveDl5Command = new RelayCommand(new Action<object>(RemoveDl5Command_Execute), new Predicate<object>(RemoveDl5Command_CanExecute));
        }
        return _RemoveDl5Command;
      }
    }
    /// <summary>
    /// Removes each selected set from Dl5ToLoad by reference; Remove ignores a selected item that
    /// is not in the list.
    /// </summary>
    private void RemoveDl5Command_Execute(object obj)
    {
      foreach (Dl5 d in ElementiSelected)
      {
        Dl5ToLoad.Remove(d);
      }
      this.OnPropertyChanged("CanAccept");
    }
    /// <summary>
    /// The command is enabled only while at least one set is selected.
    /// </summary>
    private bool RemoveDl5Command_CanExecute(object obj)
    {
      return ElementiSelected.Count > 0;
    }
    #endregion

    #region RelayCommandPreviewClosed
    private RelayCommand _PreviewClosedCommand;
    [Newtonsoft.Json.JsonIgnore]
    public RelayCommand PreviewClosedCommand
    {
      get
      {
        if (_PreviewClosedCommand == null)
        {
          _PreviewClosedCommand = new RelayCommand(new Action<object>(PreviewClosedCommand_Execute), obj => true);
        }
        return _PreviewClosedCommand;
      }
    }

    /// <summary>
    /// Stores this instance in the settings slot for this dialog and saves the settings
    /// immediately.
    /// </summary>
    private void PreviewClosedCommand_Execute(object obj)
    {
      Configurator.Instance.MainSettings2.FormsConfig.NewProject = this;
      Configurator.Instance.Save();
    }
    #endregion

    /// <summary>
    /// Assigned by the view. A missing delegate or a null result leaves the list unchanged.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Func<ImportCsvParameters> GetMisurazioniFromCsv { get; set; }

    #region RelayCommandImportCsvFile
    private RelayCommand _ImportCsvFileCommand;
    [Newtonsoft.Json.JsonIgnore]
    public RelayCommand ImportCsvFileCommand
    {
      get
      {
        if (_ImportCsvFileCommand == null)
        {
          _ImportCsvFileCommand = new RelayCommand(new Action<object>(ImportCsvFileCommand_Execute), new Predicate<object>(ImportCsvFileCommand_CanExecute));
        }
        return _ImportCsvFileCommand;
      }
    }
    /// <summary>
    /// Builds one Dl5 from the CSV, with one single-measure config per mapped column and one value
    /// row per line returned by ImportCsvVM.Import.
    /// </summary>
    private void ImportCsvFileCommand_Execute(object obj)
    {
      BaseLogged.log.Debug("Begin");
      try
      {
        var csvData = GetMisurazioniFromCsv?.Invoke();
        // Goes on only when parameters came back, the file exists and the period is positive.
        // Otherwise nothing is added, but finally still resets the wait cursor.
        if (!string.IsNullOrEmpty(csvData?.FileName) && File.Exists(csvData.FileName) && csvData != null && csvData.Periodo > 0)
        {
          _mainVM.ComandiGrafici.WaitCursor(true);
          // In the loops below, column 0 of each line is read as the timestamp and columns 1 to n
          // as the mapped parameters in ColParameters order; ColTimeStamp and each mapping's Index
          // are not consulted here.
          var lines = ImportCsvVM.Import(csvData, null);
          Dl5 dl5 = new Dl5() { name = Path.GetFileNameWithoutExtension(csvData.FileName), createdAt = DateTime.Now };

          dl5.singleMeasures = new Singlemeasures();
          dl5.singleMeasures.config = new SingleMeasureConfig[csvData.ColParameters.Count];
          dl5.singleMeasures.values = new SingleMeasureValue[lines.Count];

          for (int i = 0; i < csvData.ColParameters.Count; i++)
          {
            // The label is the name before "(", upper-cased, and the id joins label, weighting and
            // period. For example, "Leq(A)" with period 1 gives label "LEQ" and id "LEQ_A_1". A
            // name starting with "(" is kept whole, because indexOf is then 0.
            int indexOf = csvData.ColParameters[i].ParameterName.IndexOf('(');
            var label = indexOf > 0 ? csvData.ColParameters[i].ParameterName.Substring(0, indexOf).ToUpper() : csvData.ColParameters[i].ParameterName.ToUpper();
            var measureId = $"{label}_{csvData.ColParameters[i].Ponderation}_{csvData.Periodo}";
            dl5.singleMeasures.config[i] = new SingleMeasureConfig() { period = csvData.Periodo, pond = csvData.ColParameters[i].Ponderation, label = label, measureId = measureId, unitOfMeasure = "dB" };
          }
          string timestampFormat = string.IsNullOrEmpty(csvData.TimestampFormat) ? ResourceDictionaries.Utility.LoadString("StringFormatTime") : csvData.TimestampFormat;

          for (int i = 0; i < lines.Count; i++)
          {
            // Each row's timestamp overwrites maxTimestamp, so the last row sets the maximum and
            // the first row the minimum; this matches the real range only when rows are in time
            // order. A parse error aborts the whole import, which is logged, and no set is added.
            dl5.maxTimestamp = DateTime.ParseExact(lines[i][0], timestampFormat, Thread.CurrentThread.CurrentCulture);
            if (i == 0)
              dl5.minTimestamp = dl5.maxTimestamp;
            dl5.singleMeasures.values[i] = new SingleMeasureValue()
            {
              data = new Dictionary<string, double?>(),
              timestamp = dl5.maxTimestamp.DateTimeToUnixTimeStamp()
            };
            // Values are parsed in the current culture. Two mapped columns that produce the same
            // measure id make Dictionary.Add throw, and the whole import is lost.
            for (int j = 1; j <= csvData.ColParameters.Count; j++)
            {
              dl5.singleMeasures.values[i].data.Add(dl5.singleMeasures.config[j - 1].measureId, Double.Parse(lines[i][j]));
            }
          }


          Dl5ToLoad.Add(dl5);
          this.OnPropertyChanged("CanAccept");
        }
      }
      catch (Exception ex)
      {
        BaseLogged.log.Error(ex);
      }
      finally
      {
        // Runs even when the import was skipped or failed, so the cursor is always cleared.
        _mainVM.ComandiGrafici.WaitCursor(false);
      }
      BaseLogged.log.Debug("End");
    }
    private bool ImportCsvFileCommand_CanExecute(object obj)
    {
      return true;
    }
    #endregion

    #region RelayCommandImportWithLocalParsing
    private RelayCommand _ImportWithLocalParsingCommand;
    public RelayCommand ImportWithLocalParsingCommand
    {
      get
      {
        if (_ImportWithLocalParsingCommand == null)
        {
          _ImportWithLocalParsingCommand = new RelayCommand(new Action<object>(ImportWithLocalParsingCommand_Execute), new Predicate<object>(ImportWithLocalParsingCommand_CanExecute));
        }
        return _ImportWithLocalParsingCommand;
      }
    }
    /// <summary>
    /// Asks the view for files, starting from the folder and path of the last instrument file used.
    /// With no files chosen nothing happens, and the cursor is never touched because
    /// waitCursorValue stays null.
    /// </summary>
    private void ImportWithLocalParsingCommand_Execute(object obj)
    {
      bool? waitCursorValue = null;
      try
      {
        var priorLastDir=Configurator.Instance.GetLastUsedFile(Configurazione.SaveFileNameType.Instrument);
        var filesDl5Dodl = this.GetDl5OrDodlFile?.Invoke(priorLastDir?.Dir ?? string.Empty, priorLastDir?.FullPath ?? string.Empty) ;
        if (filesDl5Dodl?.Files?.Count > 0)
        {
          // finally hands back to WaitCursor whatever value it returns here, instead of a fixed
          // false.
          waitCursorValue = MainVM.ComandiGrafici.WaitCursor(true);
          Configurator.Instance.AddLastUsedFile(Configurazione.SaveFileNameType.Instrument, filesDl5Dodl.LastFile);
          var nsc = new NoiseStudioConnection(this.MainVM.License.LoggedUser);
          // WAV files are picked by extension, ignoring case, and every other file goes to
          // LocalParsing. wavs is a deferred query, so it is evaluated again by Except and by
          // SetAudioFiles.
          var wavs = filesDl5Dodl.Files.Where(f => f.EndsWith(".wav", StringComparison.CurrentCultureIgnoreCase));
          var nonWavs = filesDl5Dodl.Files.Except(wavs);
          foreach (var file in nonWavs)
          {
            foreach (var dl5 in nsc.LocalParsing(file))
            {
              // A parsed set whose name matches a loaded one is merged into it and moved to the
              // end of the list. For example, two files that each yield set "X" leave a single "X"
              // holding both files' values.
              var oldLoaded = this.Dl5ToLoad.FirstOrDefault(d => dl5.name == d.name);
              if (oldLoaded != null)
              {
                this.Dl5ToLoad.Remove(oldLoaded);
                var newDl5 = Dl5Merge(oldLoaded, dl5);
                Dl5ToLoad.Add(newDl5);
              }
              else
                Dl5ToLoad.Add(dl5);
            }
          }
          // WAVs are handled after every set is loaded, so they can attach to sets parsed in this
          // same batch.
          SetAudioFiles(wavs, Dl5ToLoad, nsc);
        }
      }
      catch (Exception ex)
      {
        BaseLogged.log.Error(ex);
      }
      finally
      {
        if(waitCursorValue.HasValue)
          MainVM.ComandiGrafici.WaitCursor(waitCursorValue.Value);
      }
    }

    /// <summary>
    /// Attaches each WAV to the first loaded set whose id ends with the id LocalParsingWav reports.
    /// WAVs that parse to null or match no set are skipped, and with an empty Dl5ToLoad no WAV is
    /// parsed at all.
    /// </summary>
    private void SetAudioFiles(IEnumerable<string> wavs, ObservableCollection<Dl5> dl5ToLoad, NoiseStudioConnection nsc)
    {
      if (Dl5ToLoad.Count > 0)
      {
        foreach (var wav in wavs)
        {
          var localWav = nsc.LocalParsingWav(wav);
          if (localWav != null)
          {
            Dl5 dl5 = Dl5ToLoad.FirstOrDefault(d => d.id.EndsWith(localWav.id));
            if (dl5 != null)
            {
              // The whole file is read into memory, and that one byte array is referenced both by
              // the set's attachment and by the series value below.
              var session = new SoundSessionAttachment()
              {
                Attachment = File.ReadAllBytes(wav),
                FileName = Path.GetFileName(wav),
                Metadata = new SoundSessionAttachmentMetadata(),
                Name = Path.GetFileName(wav),
                Type = "WAV"
              };
              dl5.Attachments.Add(session);
              // Each set keeps a single series named "WAV" that collects every audio span; it is
              // created when the first WAV arrives.
              if (!dl5.SoundTimeSeries.Any(sts => sts.name == "WAV"))
              {
                dl5.SoundTimeSeries.Add(new Dl5SoundTimeSerie
                {
                  id = Guid.NewGuid().ToString(),
                  name = "WAV",
                  values = new List<Dl5SoundTimeSerieValue>()
                });
              }
              var sts = dl5.SoundTimeSeries.FirstOrDefault(sts => sts.name == "WAV");
              if (sts != null)
              {
                // The WAV's unix start and end times are converted using the set's own timezone.
                // The url stays empty because the bytes are carried inline.
                sts.values.Add(new Dl5SoundTimeSerieValue
                {
                  From = localWav.data.fromTimestamp.UnixTimeStampToDateTime(dl5.timezone),
                  To = localWav.data.toTimestamp.UnixTimeStampToDateTime(dl5.timezone),
                  attachments = new List<Dl5SoundTimeSerieValueAttachment>()
                  {
                    new Dl5SoundTimeSerieValueAttachment
                    {
                      metadata = localWav.data.metadata,
                      name = session.Name,
                      url = string.Empty,
                      attachment = session.Attachment
                    }
                  }
                });
              }
            }
          }
        }
      }
    }

    private bool ImportWithLocalParsingCommand_CanExecute(object obj)
    {
      return true;
    }
    #endregion

    /// <summary>
    /// Assigned by the view. The bool picks the source: false for ImportDl5Command, true for
    /// ImportDl5FromFileCommand. The result is keyed by string, and only its values are used.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Func<bool, ConcurrentDictionary<string, Dl5>> GetMisurazioni { get; set; }
    /// <summary>
    /// Takes a start folder and the full path of the last file used. A null result or an empty
    /// Files list makes the local-parsing import do nothing.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Func<string, string, Dl5OrDodlFiles?> GetDl5OrDodlFile { get; set; }

  }
}
