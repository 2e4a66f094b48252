using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond;
using MiriLia.NsModules;
using MiriLia.NsModules.F;
using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using Newtonsoft.Json;
using MiriLia.NsModules.Db;
using NsUtility;

namespace MiriLia.NsUtility
{
    /// <summary>
    /// The program's side of the cloud service: downloads measures of a sound session into
    /// <see cref="Misurazioni"/> (one <see cref="Dl5"/> per session and time range), uploads .dl5
    /// files, and reads .dl5/.dodl/.wav files from disk.
    /// </summary>
    public class NoiseStudioConnection
    {
        private readonly NoiseStudioUser _user;
        private readonly ConcurrentBag<string> _temporaryFolders = new ConcurrentBag<string>();

        /// <summary>
        /// The download of 006 reads the process-wide endpoint: it becomes the user's. A new
        /// connection (one per dialog) asks again for the measures an earlier one downloaded.
        /// </summary>
        public NoiseStudioConnection(NoiseStudioUser user)
        {
            _user = user;
            NsModules.F.DownloadMisura.Reset();
            if (!string.IsNullOrEmpty(user?.Client?.Url))
                NoiseStudioConnection2.GRAPHQLENDPOINT = user.Client.Url;
        }

        /// <summary>End of the values received (session time), session time zone, end of the previous chunk.</summary>
        public Action<DateTime, string, DateTime> ChunkDownloaded { get; set; }
        /// <summary>End of the values received, end asked, category index, measure id, session id (key of Misurazioni).</summary>
        public Action<DateTime, DateTime, int, string, string> MeasureDownloaded { get; set; }
        /// <summary>Seconds to download, measure, start and end asked: raised when a download starts.</summary>
        public Action<long, SoundMeasure, DateTime, DateTime> TimestampDownloaded { get; set; }
        /// <summary>Raised after the last category of a session.</summary>
        public Action EndDownload { get; set; }
        public ConcurrentDictionary<string, Dl5> Misurazioni { get; set; } = new ConcurrentDictionary<string, Dl5>();

        /// <summary>Range to download, in the session's time zone.</summary>
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public TimeSpan DurataComplessiva { get; set; }
        public DateTime FirstMeasureTs { get; set; }
        public string TimeZoneId { get; set; }
        public SoundSession SelectedSession { get; set; }
        public Workspace SelectedWorkspace { get; set; }
        public List<SoundMeasure> SoundMeasureCategory { get; set; } = new List<SoundMeasure>();
        public MeasureType MeasureType { get; set; }
        public string SourcePosition { get; set; }

        public static string GetMisuraId(long start, long end, SoundMeasure measure) => $"{measure?.id}_{start}_{end}";

        public static string GetSessionId(SoundSession session, long start, long end) => $"{session?.id}_{start}_{end}";

        /// <summary>The cloud id inside an id of GetMisuraId/GetSessionId (the range dropped).</summary>
        public static string TempIdToSessionId(string tempId)
        {
            var parts = tempId?.Split('_') ?? new string[0];
            return parts.Length < 3 ? tempId : string.Join("_", parts.Take(parts.Length - 2));
        }

        /// <summary>Measures sampled faster than once a second (period in ms) are decays: reverberation time.</summary>
        public static MeasureType GetMeasureType(double period, MeasureType type)
        {
            return period > 0 && period < 1000 ? MeasureType.Reverberation : type;
        }

        /// <summary>
        /// Starts the download of the measures of one kind of a session, in hourly slices, between
        /// DateStart and DateEnd (the whole measure when fromFile). Returns false when nothing starts.
        /// </summary>
        public bool DownloadMisura(SoundMeasure category, int categoryIndex, SoundSession session, bool fromFile)
        {
            var (field, pointLimit) = NsModules.F.DownloadMisura.soundMeasureMap(category?.kind);
            if (session is null || string.IsNullOrEmpty(field))
                return false;

            string timeZone = string.IsNullOrEmpty(TimeZoneId) ? session.timezone : TimeZoneId;
            long start = DateStart.DateTimeToUnixTimeStamp(timeZone), end = DateEnd.DateTimeToUnixTimeStamp(timeZone);
            if (fromFile && category is SoundTimeMeasure tm)
            {
                start = tm.minTimestamp.DateTimeToUnixTimeStamp();
                end = tm.maxTimestamp.DateTimeToUnixTimeStamp();
            }
            string misuraId = GetMisuraId(start, end, category), sessionId = GetSessionId(session, start, end);
            DateTime dateEnd = end.UnixTimeStampToDateTime(timeZone);
            TimestampDownloaded?.Invoke(end - start, category, start.UnixTimeStampToDateTime(timeZone), dateEnd);

            Task.Run(() =>
            {
                DateTime last = start.UnixTimeStampToDateTime(timeZone);
                try
                {
                    // The slices of 006 end a tick before each hour and are cut to whole seconds: the
                    // span ends a tick after end, so that the slices ask for the value at end too.
                    var responses = FSharpAsync.RunSynchronously(NsModules.F.DownloadMisura.AsyncDownloadMisura(
                        _user.Token, SelectedWorkspace?.id, session.id, field, pointLimit, start.UnixTimeStampToDateTime().Ticks, end.UnixTimeStampToDateTime().Ticks + 1), null, null);
                    var dl5 = Misurazioni.GetOrAdd(sessionId, _ => new Dl5
                    {
                        id = session.id,
                        name = session.name ?? session.source,
                        timezone = timeZone,
                        WorkspaceId = SelectedWorkspace?.id,
                        createdAt = session.createdAt,
                        MeasureType = MeasureType,
                        SourcePosition = SourcePosition,
                    });
                    foreach (var measure in responses.Select(r => r.Data?["viewer"]?["workspace"]?["soundSession"]?[field]).Where(m => m != null).SelectMany(m => m))
                    {
                        long? lastTs = AddMeasure(dl5, category, (string)measure["config"], (string)measure["values"]);
                        if (lastTs.HasValue)
                        {
                            DateTime chunkEnd = lastTs.Value.UnixTimeStampToDateTime(timeZone);
                            ChunkDownloaded?.Invoke(chunkEnd, timeZone, last);
                            last = chunkEnd;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BaseLogged.log.Error(ex);
                }
                MeasureDownloaded?.Invoke(last, dateEnd, categoryIndex, misuraId, sessionId);
                if (categoryIndex < 0 || categoryIndex >= SoundMeasureCategory.Count - 1)
                    EndDownload?.Invoke();
            });
            return true;
        }

        /// <summary>
        /// Adds the decoded values and the configuration of one measure to the session (a measure of a
        /// kind already there joins its list), its spectra carrying the cloud measure's id; returns the last timestamp.
        /// </summary>
        private static long? AddMeasure(Dl5 dl5, SoundMeasure category, string config, string values)
        {
            string kind = category.kind;
            lock (dl5)
            {
                if (kind == "SoundTimeSingleMeasure")
                {
                    dl5.singleMeasures ??= new Singlemeasures();
                    dl5.singleMeasures.config = Unisci(dl5.singleMeasures.config, JsonConvert.DeserializeObject<SingleMeasureConfig[]>(config));
                    dl5.singleMeasures.values = dl5.singleMeasures.values.Concat(JsonConvert.DeserializeObject<SingleMeasureValue[]>(values)).ToArray();
                    return SetRange(dl5, dl5.singleMeasures.values.Select(v => v.timestamp));
                }
                var octave = new OctaveMeasures
                {
                    config = JsonConvert.DeserializeObject<OctaveMeasureConfig[]>(config),
                    values = JsonConvert.DeserializeObject<OctaveMeasureValue[]>(values)
                };
                foreach (var c in octave.config)
                    c.CloudMeasureId = category.id;
                if (kind == "SoundTimeOctaveMeasure")
                    octave = dl5.octaveMeasures = Append(dl5.octaveMeasures, octave);
                else
                    octave = dl5.thirdOctaveMeasures = Append(dl5.thirdOctaveMeasures, octave);
                return SetRange(dl5, octave.values.Select(v => v.timestamp));
            }
        }

        private static OctaveMeasures Append(OctaveMeasures old, OctaveMeasures added)
        {
            if (old == null)
                return added;
            old.config = Unisci(old.config, added.config);
            old.values = old.values.Concat(added.values).ToArray();
            return old;
        }

        /// <summary>The configurations of old with those of added whose measure is not there yet.</summary>
        private static T[] Unisci<T>(T[] old, T[] added) where T : MiriLia.NsAnalysisBase.Sessions.Noise.StandardAnalysis.StandardAnalysisConfig =>
            old.Concat(added.Where(c => old.All(o => o.measureId != c.measureId))).ToArray();

        private static long? SetRange(Dl5 dl5, IEnumerable<long> timestamps)
        {
            if (!timestamps.Any())
                return null;
            DateTime min = timestamps.Min().UnixTimeStampToDateTime(dl5.timezone), max = timestamps.Max().UnixTimeStampToDateTime(dl5.timezone);
            if (dl5.minTimestamp == default || min < dl5.minTimestamp)
                dl5.minTimestamp = min;
            if (max > dl5.maxTimestamp)
                dl5.maxTimestamp = max;
            return timestamps.Max();
        }

        /// <summary>Sends a .dl5 file to a workspace for conversion into sound sessions; returns the conversion job's id.</summary>
        public string UploadFile(string path, string workspaceId, string token)
        {
            var response = NoiseStudioConnection2.runQuery("mutation{uploadSoundFile(workspaceId:\"" + workspaceId + "\",fileName:\"" + Path.GetFileName(path)
                + "\",content:\"" + Convert.ToBase64String(File.ReadAllBytes(path)) + "\"){id kind}}", _user.Client.Url, token);
            return (string)response.Data?["uploadSoundFile"]?["id"] ?? string.Empty;
        }

        /// <summary>The conversion jobs of a workspace.</summary>
        public Task<List<SoundSessionsConvertJob>> GetWorkspaceJobs(string workspaceId)
        {
            return Task.Run(() =>
            {
                var response = NoiseStudioConnection2.runQuery("{viewer{workspace(id:\"" + workspaceId + "\"){soundSessionsConvertJobs{id kind}}}}", _user.Client.Url, _user.Token);
                return response.Data?["viewer"]?["workspace"]?["soundSessionsConvertJobs"]?.ToObject<List<SoundSessionsConvertJob>>();
            });
        }

        /// <summary>
        /// Reads the sessions of a .dl5 file (JSON of one Dl5) or of a .dodl file (a zip archive of
        /// .dl5 files, extracted into a temporary folder).
        /// </summary>
        public IEnumerable<Dl5> LocalParsing(string path)
        {
            if (Path.GetExtension(path).Equals(".dodl", StringComparison.OrdinalIgnoreCase))
            {
                string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                _temporaryFolders.Add(folder);
                ZipFile.ExtractToDirectory(path, folder);
                return Directory.GetFiles(folder, "*.dl5", SearchOption.AllDirectories).OrderBy(f => f).SelectMany(LocalParsing).ToList();
            }
            var dl5 = JsonConvert.DeserializeObject<Dl5>(File.ReadAllText(path));
            // The recording time, as the cloud path gives it: the range of the session's values.
            SetRange(dl5, new IEnumerable<OneSecondValue>[] { dl5.singleMeasures?.values, dl5.octaveMeasures?.values, dl5.thirdOctaveMeasures?.values }
                .Where(v => v != null).SelectMany(v => v).Select(v => v.timestamp));
            return new[] { dl5 };
        }

        /// <summary>
        /// Reads a recording named "&lt;session id&gt;_&lt;Unix start, s&gt;.wav": its session id and the
        /// time it covers (length of the data chunk over the byte rate). Null for any other file.
        /// </summary>
        public LocalWav LocalParsingWav(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            int separator = name.LastIndexOf('_');
            if (separator < 1 || !long.TryParse(name.Substring(separator + 1), out long from))
                return null;
            using var reader = new BinaryReader(File.OpenRead(path));
            reader.ReadBytes(12);
            int byteRate = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string chunk = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (chunk == "data")
                    return new LocalWav { id = name.Substring(0, separator), data = new LocalWavData { fromTimestamp = from, toTimestamp = from + (byteRate > 0 ? size / byteRate : 0) } };
                byte[] content = reader.ReadBytes(size);
                if (chunk == "fmt ")
                    byteRate = BitConverter.ToInt32(content, 8);
            }
            return null;
        }

        public void DeleteTemporaryFolders()
        {
            while (_temporaryFolders.TryTake(out string folder))
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }

    public class LocalWav
    {
        public string id { get; set; }
        public LocalWavData data { get; set; }
    }

    public class LocalWavData
    {
        public long fromTimestamp { get; set; }
        public long toTimestamp { get; set; }
        public SoundSessionAttachmentMetadata metadata { get; set; } = new SoundSessionAttachmentMetadata();
    }
}

namespace MiriLia.NsModules.NoiseStudio.NdcNsConnection
{
    /// <summary>The name under which BuildingTreeVM reaches the connection's static members.</summary>
    public class NoiseStudioConnection : MiriLia.NsUtility.NoiseStudioConnection
    {
        public NoiseStudioConnection(global::NsUtility.NoiseStudioUser user) : base(user) { }
    }
}
