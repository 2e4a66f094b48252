// Part of the stand-in for the cloud measurement service: the GraphQL schema its clients query.
using MessagePack;
using Path = System.IO.Path;
using Newtonsoft.Json.Linq;

namespace NoiseStudioCloud;

public class Query
{
    public Viewer GetViewer(CloudData data) => new Viewer(data);
}

public class Viewer(CloudData data)
{
    public WorkspaceConnection Workspaces => new(data.Workspaces().Select(w => new WorkspaceEdge(w)).ToList());
    public Workspace GetWorkspace(string id) => data.Workspaces().FirstOrDefault(w => w.Id == id);
}

public record WorkspaceConnection(List<WorkspaceEdge> Edges);
public record WorkspaceEdge(Workspace Node);
public record SoundSessionConnection(List<SoundSessionEdge> Edges);
public record SoundSessionEdge(SoundSession Node);
public record SoundSessionsConvertJob(string Id, string Kind);
public record ValuesFilter(long From, long To, int Count);

public class Workspace(CloudData data, string folder)
{
    private JObject Info => JObject.Parse(File.ReadAllText(Path.Combine(folder, "workspace.json")));
    public string Id => Path.GetFileName(folder);
    public string Name => (string)Info["name"];
    public DateTime CreatedAt => (DateTime)Info["createdAt"];
    public DateTime UpdatedAt => (DateTime)Info["updatedAt"];
    public SoundSessionConnection SoundSessions => new(Sessions().Select(s => new SoundSessionEdge(s)).ToList());
    public SoundSession GetSoundSession(string id) => Sessions().FirstOrDefault(s => s.Id == id);
    public List<SoundSessionsConvertJob> SoundSessionsConvertJobs => data.Jobs.GetValueOrDefault(Id) ?? [];

    private IEnumerable<SoundSession> Sessions() =>
        Directory.GetFiles(folder, "*.dl5").OrderBy(f => f).Select(f => new SoundSession(JObject.Parse(File.ReadAllText(f)), Path.GetFileName(f)));
}

/// <summary>A session is a .dl5 file: the JSON of its single, octave and third-octave values.</summary>
public class SoundSession(JObject dl5, string fileName)
{
    public string Id => (string)dl5["id"] ?? Path.GetFileNameWithoutExtension(fileName);
    public string Kind => (string)dl5["kind"] ?? "SoundSessionNoise";
    public string Name => (string)dl5["name"];
    public string Source => (string)dl5["source"] ?? fileName;
    public string Timezone => (string)dl5["timezone"];
    public DateTime CreatedAt => (DateTime)dl5["createdAt"];
    public List<SoundTimeMeasure> TimeSingleMeasures => Measures("singleMeasures", "SoundTimeSingleMeasure", 30000);
    public List<SoundTimeMeasure> TimeOctaveMeasures => Measures("octaveMeasures", "SoundTimeOctaveMeasure", 4000);
    public List<SoundTimeMeasure> TimeThirdOctaveMeasures => Measures("thirdOctaveMeasures", "SoundTimeThirdOctaveMeasure", 4000);

    private List<SoundTimeMeasure> Measures(string field, string kind, int pointLimit) =>
        dl5[field] is JObject measure ? [new SoundTimeMeasure(Id + "-" + field, kind, measure, pointLimit)] : [];
}

public class SoundTimeMeasure(string id, string kind, JObject measure, int pointLimit)
{
    private IEnumerable<JToken> All => measure["values"] ?? new JArray();
    public string Id => id;
    public string Kind => kind;
    public string Name => string.Join(", ", measure["config"].Select(c => (string)c["label"]));
    /// <summary>JSON of the measure's configuration (ids, labels, weightings, period, bands).</summary>
    public string Config => measure["config"].ToString(Newtonsoft.Json.Formatting.None);
    public int PointLimit => pointLimit;
    public int TotalValues => All.Count();
    public DateTime MinTimestamp => DateTime.UnixEpoch.AddSeconds(All.Min(v => (long)v["timestamp"]));
    public DateTime MaxTimestamp => DateTime.UnixEpoch.AddSeconds(All.Max(v => (long)v["timestamp"]));

    /// <summary>The values between from and to (Unix seconds), at most count: base64 of one MessagePack array.</summary>
    public string GetValues(ValuesFilter filter)
    {
        var values = filter == null ? All : All.Where(v => (long)v["timestamp"] >= filter.From && (long)v["timestamp"] <= filter.To).Take(filter.Count);
        return Convert.ToBase64String(MessagePackSerializer.ConvertFromJson(new JArray(values).ToString(Newtonsoft.Json.Formatting.None)));
    }
}

public class Mutation
{
    /// <summary>Stores an uploaded .dl5 file as a new session of the workspace; the conversion ends at once.</summary>
    public SoundSessionsConvertJob UploadSoundFile(string workspaceId, string fileName, string content, CloudData data)
    {
        var dl5 = JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(content)));
        string id = Guid.NewGuid().ToString("N");
        dl5["id"] = id;
        dl5["source"] = fileName;
        dl5["createdAt"] = DateTime.UtcNow;
        File.WriteAllText(Path.Combine(data.Folder, workspaceId, id + ".dl5"), dl5.ToString());
        var job = new SoundSessionsConvertJob(id, "COMPLETED");
        data.Jobs.AddOrUpdate(workspaceId, [job], (_, jobs) => [.. jobs, job]);
        return job;
    }
}

public class CloudData(string folder)
{
    public string Folder => folder;
    public JArray Users => JArray.Parse(File.ReadAllText(Path.Combine(folder, "users.json")));
    public System.Collections.Concurrent.ConcurrentDictionary<string, List<SoundSessionsConvertJob>> Jobs { get; } = new();
    public IEnumerable<Workspace> Workspaces() => Directory.GetDirectories(folder).OrderBy(d => d).Select(d => new Workspace(this, d));
}
