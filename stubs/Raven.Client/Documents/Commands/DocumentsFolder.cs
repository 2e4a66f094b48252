// Stand-in for the RavenDB server's storage (reached by Raven.Client.Documents.Commands): documents are JSON files
// <folder>/<collection>/<escaped id>.json; a document's time series are <folder>/@timeseries/<escaped id>/<escaped name>.json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Raven.Client.Documents.Session.TimeSeries;

namespace Raven.Client.Documents.Commands;

public class DocumentsFolder
{
    const string TimeSeriesFolder = "@timeseries";

    public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        Formatting = Formatting.Indented
    });

    public DocumentsFolder(string path)
    {
        Path = path;
    }

    public string Path { get; }

    /// <summary>
    /// Ids keep their case in the file name, so on a case-sensitive file system "Users/1" and
    /// "users/1" are separate documents here; RavenDB treats document ids case-insensitively.
    /// </summary>
    static string FileName(string name) => Uri.EscapeDataString(name) + ".json";

    string FindDocument(string id)
    {
        if (!Directory.Exists(Path)) return null;
        return Directory.EnumerateDirectories(Path)
            .Where(d => System.IO.Path.GetFileName(d) != TimeSeriesFolder)
            .Select(d => System.IO.Path.Combine(d, FileName(id)))
            .FirstOrDefault(File.Exists);
    }

    public JObject Read(string id)
    {
        var file = FindDocument(id);
        return file == null ? null : JObject.Parse(File.ReadAllText(file));
    }

    public IEnumerable<(string Id, JObject Document)> ReadCollection(string collection)
    {
        var dir = System.IO.Path.Combine(Path, collection);
        if (!Directory.Exists(dir)) yield break;
        foreach (var file in Directory.EnumerateFiles(dir, "*.json"))
            yield return (Uri.UnescapeDataString(System.IO.Path.GetFileNameWithoutExtension(file)), JObject.Parse(File.ReadAllText(file)));
    }

    public void Write(string collection, string id, JObject document)
    {
        var old = FindDocument(id);
        var file = System.IO.Path.Combine(Path, collection, FileName(id));
        if (old != null && old != file) File.Delete(old);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
        File.WriteAllText(file, document.ToString(Formatting.Indented));
    }

    public void Delete(string id)
    {
        var file = FindDocument(id);
        if (file != null) File.Delete(file);
        var series = System.IO.Path.Combine(Path, TimeSeriesFolder, Uri.EscapeDataString(id));
        if (Directory.Exists(series)) Directory.Delete(series, true);
    }

    string TimeSeriesFile(string documentId, string name) =>
        System.IO.Path.Combine(Path, TimeSeriesFolder, Uri.EscapeDataString(documentId), FileName(name));

    public List<TimeSeriesEntry> ReadTimeSeries(string documentId, string name)
    {
        var file = TimeSeriesFile(documentId, name);
        if (!File.Exists(file)) return new List<TimeSeriesEntry>();
        using var reader = new JsonTextReader(File.OpenText(file));
        return Serializer.Deserialize<List<TimeSeriesEntry>>(reader);
    }

    public void WriteTimeSeries(string documentId, string name, List<TimeSeriesEntry> entries)
    {
        var file = TimeSeriesFile(documentId, name);
        if (entries.Count == 0)
        {
            if (File.Exists(file)) File.Delete(file);
            return;
        }
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
        using var writer = File.CreateText(file);
        Serializer.Serialize(writer, entries);
    }
}
