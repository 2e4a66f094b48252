using MiriLia.NsModules.Configurazione;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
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
    /// <summary>The frequency weightings by name (A, C, Z).</summary>
    public Dictionary<string, Ponderazione> Ponderazioni { get; set; } = Ponderazione.Standard();
    /// <summary>The measuring systems (instruments and calibration) the reports choose from.</summary>
    public List<NsUtility.Config.SistemiDiMisura> SistemiDiMisura { get; set; } = new();

    /// <summary>
    /// The parameters of the equal-loudness formulas of ISO 226:2003 by third-octave band (Table 1 of the standard:
    /// exponent αf, magnitude Lu, hearing threshold Tf).
    /// </summary>
    public Dictionary<double, Interfaces.LpParameters> LpParameters { get; set; } = Tabella226(
        [20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500],
        [0.532, 0.506, 0.480, 0.455, 0.432, 0.409, 0.387, 0.367, 0.349, 0.330, 0.315, 0.301, 0.288, 0.276, 0.267, 0.259, 0.253, 0.250, 0.246, 0.244, 0.243, 0.243, 0.243, 0.242, 0.242, 0.245, 0.254, 0.271, 0.301],
        [-31.6, -27.2, -23.0, -19.1, -15.9, -13.0, -10.3, -8.1, -6.2, -4.5, -3.1, -2.0, -1.1, -0.4, 0.0, 0.3, 0.5, 0.0, -2.7, -4.1, -1.0, 1.7, 2.5, 1.2, -2.1, -7.1, -11.2, -10.7, -3.1],
        [78.5, 68.7, 59.5, 51.1, 44.0, 37.5, 31.5, 26.5, 22.1, 17.9, 14.4, 11.4, 8.6, 6.2, 4.4, 3.0, 2.2, 2.4, 3.5, 1.7, -1.3, -4.2, -6.0, -5.4, -1.5, 6.0, 12.6, 13.9, 12.3]);

    /// <summary>The parameters of the ISO 226:1987 formulas by third-octave band (exponent αf, bf, hearing threshold Tf).</summary>
    public Dictionary<double, Interfaces.LpParameters> LpParameters1987 { get; set; } = Tabella226(
        [20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500],
        [2.347, 2.190, 2.050, 1.879, 1.724, 1.579, 1.512, 1.466, 1.426, 1.394, 1.372, 1.344, 1.304, 1.256, 1.203, 1.135, 1.062, 1.000, 0.967, 0.943, 0.932, 0.933, 0.937, 0.952, 0.974, 1.027, 1.135, 1.266, 1.501],
        null,
        [74.3, 65.0, 56.3, 48.4, 41.7, 35.5, 29.8, 25.1, 20.7, 16.8, 13.8, 11.2, 8.9, 7.2, 6.0, 5.0, 4.4, 4.2, 3.7, 2.6, 1.0, -1.2, -3.6, -3.9, -1.1, 6.6, 15.3, 16.4, 11.6],
        [0.00561, 0.00527, 0.00481, 0.00404, 0.00383, 0.00286, 0.00259, 0.00257, 0.00256, 0.00255, 0.00254, 0.00248, 0.00229, 0.00201, 0.00162, 0.00111, 0.00052, 0, -0.00039, -0.00067, -0.00092, -0.00105, -0.00104, -0.00088, -0.00055, 0, 0.00089, 0.00211, 0.00488]);

    /// <summary>
    /// The parameters of the ISO 226:2023 formulas by third-octave band (exponent αf, magnitude Lu, hearing threshold Tf).
    /// At 1 kHz Tf = 2.4 dB, as the formula's term 10^0.072 = 10^(0.3·2.4/10) takes it, so N dB there reads N phon.
    /// </summary>
    public Dictionary<double, Interfaces.LpParameters> LpParameters2023 { get; set; } = Tabella226(
        [20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500],
        [0.635, 0.602, 0.569, 0.537, 0.509, 0.482, 0.456, 0.433, 0.412, 0.391, 0.373, 0.357, 0.343, 0.330, 0.320, 0.311, 0.303, 0.300, 0.295, 0.292, 0.290, 0.290, 0.289, 0.289, 0.289, 0.293, 0.303, 0.323, 0.354],
        [-31.5, -27.2, -23.1, -19.3, -16.1, -13.1, -10.4, -8.2, -6.3, -4.6, -3.2, -2.1, -1.2, -0.5, 0.0, 0.4, 0.5, 0.0, -2.7, -4.2, -1.2, 1.4, 2.3, 1.0, -2.3, -7.2, -11.2, -10.9, -3.5],
        [78.1, 68.7, 59.5, 51.1, 44.0, 37.5, 31.5, 26.5, 22.1, 17.9, 14.4, 11.4, 8.4, 5.8, 3.8, 2.1, 1.0, 2.4, 1.9, 0.5, -1.5, -3.1, -4.0, -3.8, -1.8, 2.5, 6.8, 8.4, 14.4]);

    private static Dictionary<double, Interfaces.LpParameters> Tabella226(double[] bande, double[] alfa, double[] lu, double[] tf, double[] bf = null) =>
        bande.Select((b, i) => (b, i)).ToDictionary(x => x.b, x => new Interfaces.LpParameters { Alfa_f = alfa[x.i], Lu = lu?[x.i] ?? 0, Tf = tf[x.i], bf = bf?[x.i] ?? 0 });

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

    /// <summary>
    /// The reference curves of the insulation rating per band (UNI EN ISO 717-1, airborne and facade,
    /// with the spectra of C and Ctr) and of the impact rating (UNI EN ISO 717-2), in third-octave and
    /// octave bands.
    /// </summary>
    public Dictionary<double, InsulationReferenceValues> AirborneReferences { get; set; } = Riferimenti(
        [33, 36, 39, 42, 45, 48, 51, 52, 53, 54, 55, 56, 56, 56, 56, 56],
        [-29, -26, -23, -21, -19, -17, -15, -13, -12, -11, -10, -9, -9, -9, -9, -9],
        [-20, -20, -18, -16, -15, -14, -13, -12, -11, -9, -8, -9, -10, -11, -13, -15],
        [36, 45, 52, 55, 56], [-21, -14, -8, -5, -4], [-14, -10, -7, -4, -6]);

    public Dictionary<double, InsulationReferenceValues> ImpactReferences { get; set; } = Riferimenti(
        [62, 62, 62, 62, 62, 62, 61, 60, 59, 58, 57, 54, 51, 48, 45, 42], null, null, [67, 67, 65, 62, 49], null, null);

    private static readonly double[] Terzi = [100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150];
    private static readonly double[] Ottave = [125, 250, 500, 1000, 2000];

    private static Dictionary<double, InsulationReferenceValues> Riferimenti(double[] terzi, double[] c, double[] ctr,
        double[] ottave, double[] ottaveC, double[] ottaveCtr)
    {
        var ret = Terzi.Select((b, i) => (b, i)).ToDictionary(x => x.b, x => new InsulationReferenceValues
            { Third = terzi[x.i], C = c?[x.i] ?? 0, Ctr = ctr?[x.i] ?? 0 });
        for (int i = 0; i < Ottave.Length; i++)
        {
            ret[Ottave[i]].Octave = ottave[i];
            ret[Ottave[i]].OctaveC = ottaveC?[i] ?? 0;
            ret[Ottave[i]].OctaveCtr = ottaveCtr?[i] ?? 0;
        }
        return ret;
    }

    /// <summary>The reference curve the index is rated by (impact or airborne), at those of the bands it has.</summary>
    public static Dictionary<double, InsulationReferenceValues> GetReferenceByIndex(IndexEnum index, double[] bands)
    {
        var riferimenti = index.ToNoiseType() == NoiseType.Impact ? Instance.ImpactReferences : Instance.AirborneReferences;
        return bands.Where(riferimenti.ContainsKey).ToDictionary(b => b, b => riferimenti[b]);
    }

    /// <summary>The building measurement or rating standard with this name, or null.</summary>
    public NsUtility.NormativaBuilding GetNormativaBuilding(string name) =>
        MainSettings2.NormativeBuilding.FirstOrDefault(n => n.Name == name);

    /// <summary>The reference standard (building classes and limits) with this reference, or null.</summary>
    public NsUtility.StandardIndex GetRiferimentoNormativoInsulation(string reference) =>
        MainSettings2.RiferimentiNormativiInsulation.FirstOrDefault(n => n.Reference == reference);

    /// <summary>
    /// Stores a reference standard the editor gave back: an edited one is already in the list, a new
    /// one replaces the writable standard with its reference (a read-only one stays) or is added; the settings are saved.
    /// </summary>
    public void SetRiferimentoNormativoInsulation(NsUtility.StandardIndex riferimento)
    {
        var riferimenti = MainSettings2.RiferimentiNormativiInsulation;
        if (!riferimenti.Contains(riferimento))
        {
            int i = riferimenti.FindIndex(n => n.Reference == riferimento.Reference);
            if (i < 0)
                riferimenti.Add(riferimento);
            else if (!riferimenti[i].IsReadOnly)
                riferimenti[i] = riferimento;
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
    /// <summary>The building standards, from NormativePredefinite until the settings file holds them (then as stored).</summary>
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<NsUtility.NormativaBuilding> NormativeBuilding { get; set; } = NsUtility.NormativePredefinite.Building();
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<NsUtility.StandardIndex> RiferimentiNormativiInsulation { get; set; } = NsUtility.NormativePredefinite.Riferimenti();
    public ReverberationSettings ReverberationSettings { get; set; } = new();
    /// <summary>The environmental noise standards (territorial classes) that projects refer to, from NormativePredefinite until the settings file holds them.</summary>
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<Normativa> Normative { get; set; } = NsUtility.NormativePredefinite.Ambientali();
    public GraphicSettings GraphicSettings { get; set; } = new();
    /// <summary>The environment program's forms settings, by form.</summary>
    public FormsConfig FormsConfig { get; set; } = new();
    /// <summary>The projects opened lately, the latest first.</summary>
    public List<Configurazione.RecentProject> RecentProjects { get; set; }
    /// <summary>The standard of the project being analysed (its time slots split the events table's LAeq,TR); not saved.</summary>
    [JsonIgnore]
    public Normativa NormativaInUso { get; set; }
}

public class FormsConfig
{
    /// <summary>The cloud download form: the file last uploaded.</summary>
    public NoiseStudioFormConfig NoiseStudio { get; set; }
    /// <summary>The new-project form (the environment program keeps its folder and import choices).</summary>
    public object NewProject { get; set; }
    /// <summary>The tonal search settings last confirmed (the environment program reads them back as its ConfRicercaTonaliVM).</summary>
    [Newtonsoft.Json.JsonProperty("ConfRicercaTonali")]
    public object ConfRicercaTonaliSalvata { get; set; }
    /// <summary>The frequency ranges and thresholds of the last ISO 1996-2:2017 survey search of tonal components.</summary>
    public Interfaces.RicercaTonaliSurveyParameters ConfRicercaTonaliIso1996_2_2017 { get; set; }
    /// <summary>The sources summary and the per-period summary as last closed (the environment program reads them back as its view models).</summary>
    [Newtonsoft.Json.JsonProperty("RiassuntoSorgenti")]
    public object RiassuntoSorgentiSalvato { get; set; }
    [Newtonsoft.Json.JsonProperty("SorgentiPerPeriodo")]
    public object SorgentiPerPeriodoSalvato { get; set; }
}

public class NoiseStudioFormConfig
{
    public string FilePath { get; set; }
}

public class GraphicSettings
{
    public SplashScreenSettings SplashScreenSettings { get; set; } = new();
}

public class SplashScreenSettings
{
    /// <summary>Seconds the start splash stays up at least; 0 turns it off.</summary>
    public int MinTime { get; set; } = 5;
}
