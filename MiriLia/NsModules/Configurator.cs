using MiriLia.NsModules.Configurazione;
using MiriLia.NsModules.ResourceDictionaries;
using Newtonsoft.Json;

namespace MiriLia.NsModules;

/// <summary>
/// The user's settings, read from and saved to a JSON file in the user's application-data folder.
/// </summary>
public class Configurator
{
    private static Configurator _instance;

    /// <summary>The settings file: %APPDATA%/MiriLia/settings.json.</summary>
    public static string SettingsFile { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiriLia", "settings.json");

    public static Configurator Instance => _instance ??= Load();

    public MainSettings MainSettings { get; set; } = new();
    public MainSettings2 MainSettings2 { get; set; } = new();

    private static Configurator Load()
    {
        if (File.Exists(SettingsFile))
            return JsonConvert.DeserializeObject<Configurator>(File.ReadAllText(SettingsFile)) ?? new Configurator();
        return new Configurator();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    public void AddLastUsedFile(SaveFileNameType type, string fullPath)
    {
        MainSettings2.LastUsedFiles[type] = new UsedFileName(fullPath);
        Save();
    }

    public UsedFileName GetLastUsedFile(SaveFileNameType type) => MainSettings2.LastUsedFiles.GetValueOrDefault(type);

    /// <summary>The folder last used for this kind of file, or the given path when there is none.</summary>
    public static string GetInitalPath(string path, SaveFileNameType type)
    {
        var dir = Instance.GetLastUsedFile(type)?.Dir;
        return string.IsNullOrEmpty(dir) ? path : dir;
    }

    public void SaveLayout(LayoutConfig layout, string xml)
    {
        MainSettings2.Layouts[layout] = xml;
        Save();
    }

    public string LoadLayout(LayoutConfig layout) => MainSettings2.Layouts.GetValueOrDefault(layout);

    /// <summary>The building measurement or rating standard with this name, or null.</summary>
    public NsUtility.NormativaBuilding GetNormativaBuilding(string name) =>
        MainSettings2.NormativeBuilding.FirstOrDefault(n => n.Name == name);

    /// <summary>The reference standard (building classes and limits) with this reference, or null.</summary>
    public NsUtility.StandardIndex GetRiferimentoNormativoInsulation(string reference) =>
        MainSettings2.RiferimentiNormativiInsulation.FirstOrDefault(n => n.Reference == reference);

    /// <summary>
    /// Stores a reference standard the editor gave back: an edited one is already in the list, a new
    /// one replaces the standard with its reference or is added; the settings are saved.
    /// </summary>
    public void SetRiferimentoNormativoInsulation(NsUtility.StandardIndex riferimento)
    {
        var riferimenti = MainSettings2.RiferimentiNormativiInsulation;
        if (!riferimenti.Contains(riferimento))
        {
            int i = riferimenti.FindIndex(n => n.Reference == riferimento.Reference);
            if (i >= 0)
                riferimenti[i] = riferimento;
            else
                riferimenti.Add(riferimento);
        }
        Save();
    }
}

public class MainSettings
{
    /// <summary>Index into LanguageAccepted: 0 is Italian.</summary>
    public int Language { get; set; }
    public List<string> LanguageAccepted { get; set; } = ["it-IT", "en-US"];
}

public class MainSettings2
{
    /// <summary>Base address of the update and template site; points at this machine unless set.</summary>
    public string UrlBase { get; set; } = "http://127.0.0.1/";
    public bool EnableLocalParsing { get; set; }
    public bool EnableUploadMeasures { get; set; }
    public bool EnableCsvLoadMeasures { get; set; }
    public Dictionary<SaveFileNameType, UsedFileName> LastUsedFiles { get; set; } = new();
    public Dictionary<LayoutConfig, string> Layouts { get; set; } = new();
    /// <summary>The isolation program's forms settings; it reads them back as its own FormsConfig.</summary>
    public object FormsConfigIsolation { get; set; }
    public List<NsUtility.NormativaBuilding> NormativeBuilding { get; set; } = new();
    public List<NsUtility.StandardIndex> RiferimentiNormativiInsulation { get; set; } = new();
}
