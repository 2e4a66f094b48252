/*
 * Runs the program's cloud client against a local replacement of the cloud service, which the
 * fixture starts once per test class on a copy of CloudData and stops in Dispose. While it runs,
 * TimeSerie.DatabaseFolder and the UrlBase setting point into that copy and at the service;
 * Dispose puts both back. The tests sign in, list workspaces and sessions, download measure
 * categories, upload a file, parse local files and try the licence login. Downloads finish
 * asynchronously, so each download test sets a MeasureDownloaded or EndDownload callback, calls
 * DownloadMisura.Reset, starts the download and waits on a ManualResetEventSlim for at most 30 s.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.F;
using MiriLia.NsModules.Licenze;
using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using MiriLia.NsUtility;
using NsUtility;

namespace MiriLia.Tests;

/// <summary>Starts the local replacement of the cloud service on a free loopback port, on a copy of CloudData.</summary>
public sealed class CloudServiceFixture : IDisposable
{
    private readonly WebApplication _app;
    /// <summary>
    /// Field initializers run before the constructor body, so these hold the values in force before
    /// the fixture changed them, and Dispose restores them.
    /// </summary>
    private readonly string _oldDatabaseFolder = TimeSerie.DatabaseFolder;
    private readonly string _oldUrlBase = Configurator.Instance.MainSettings2.UrlBase;
    /// <summary>
    /// A random name under the temp folder, so each fixture works on its own copy; Dispose deletes
    /// it with everything in it.
    /// </summary>
    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public string BaseUrl { get; }

    public CloudServiceFixture()
    {
        // Copies every file, keeping its path relative to CloudData, so the service sees the same
        // layout; the folders are created first because File.Copy does not create them.
        foreach (var file in Directory.GetFiles("CloudData", "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(DataFolder, Path.GetRelativePath("CloudData", file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // Port 0 makes the OS choose a free loopback port; the listener is stopped at once so the
        // service can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";
        _app = NoiseStudioCloud.Program.Build(port, DataFolder);
        // Blocking on StartAsync means the service is listening before any test sends a request.
        _app.StartAsync().Wait();
        // Documents stored during the tests land inside DataFolder and are removed with it.
        TimeSerie.DatabaseFolder = Path.Combine(DataFolder, "Database");
        // The program's setting points at the replacement.
        Configurator.Instance.MainSettings2.UrlBase = BaseUrl + "/";
    }

    /// <summary>
    /// A user that is not signed in, for tests that only need user details or that sign in by
    /// another route.
    /// </summary>
    public NoiseStudioUser NewUser() => new NoiseStudioUser
    {
        UserName = "tecnico@studio.example",
        EMail = "tecnico@studio.example",
        AuthenticationString = "cHJvZ3JhbW1hOg==",
    };

    public NoiseStudioUser SignedInUser()
    {
        var user = NewUser();
        // Login sets the Token and Client that the cloud calls below use.
        user.Login("segreta");
        return user;
    }

    /// <summary>
    /// Downloads one measure category of the session of ws-rumore from start to end (Rome time) as the program's
    /// download pages do, and waits for it.
    /// </summary>
    public NoiseStudioConnection Scarica(Func<SoundSession, SoundMeasure> categoria, DateTime start, DateTime end, out SoundSession session)
    {
        var user = SignedInUser();
        session = NoiseStudioConnection2.loadSoundSession(user.Token, user.Client.Url, "ws-rumore", user.Client.UrlLogin, user.UserName,
            NoiseStudioUser.GetPassword(), user.AuthenticationString).Single();
        var nsc = new NoiseStudioConnection(user)
        {
            DateStart = start,
            DateEnd = end,
            TimeZoneId = "Europe/Rome",
            SelectedWorkspace = new Workspace { id = "ws-rumore" },
        };
        var downloaded = new ManualResetEventSlim();
        nsc.MeasureDownloaded = (measureEnd, dateEnd, index, misuraId, sessionId) => downloaded.Set();
        DownloadMisura.Reset();
        // Index -1 is passed as the category index; the download must report that it started, and
        // the callback above sets the event whatever arguments it receives.
        Assert.True(nsc.DownloadMisura(categoria(session), -1, session, false));
        Assert.True(downloaded.Wait(30000));
        return nsc;
    }

    public void Dispose()
    {
        // The service is stopped before the settings are restored and its data folder is deleted.
        _app.StopAsync().Wait();
        TimeSerie.DatabaseFolder = _oldDatabaseFolder;
        Configurator.Instance.MainSettings2.UrlBase = _oldUrlBase;
        Directory.Delete(DataFolder, true);
    }
}

/// <summary>
/// Shares a collection with the other tests that change TimeSerie.DatabaseFolder, so xUnit does not
/// run them in parallel.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class CloudTests : IClassFixture<CloudServiceFixture>
{
    private readonly CloudServiceFixture _cloud;
    /// <summary>
    /// Read as Rome time, because every connection below sets TimeZoneId to Europe/Rome.
    /// </summary>
    private static readonly DateTime Noon = new DateTime(2024, 5, 1, 12, 0, 0);

    public CloudTests(CloudServiceFixture cloud)
    {
        _cloud = cloud;
    }

    /// <summary>
    /// Single requires the workspace to hold exactly one session and throws otherwise.
    /// </summary>
    private SoundSession LoadSession(NoiseStudioUser user, string workspaceId) =>
        NoiseStudioConnection2.loadSoundSession(user.Token, user.Client.Url, workspaceId, user.Client.UrlLogin, user.UserName,
            NoiseStudioUser.GetPassword(), user.AuthenticationString).Single();

    [Fact]
    public void ListsWorkspacesAndSessions()
    {
        var user = _cloud.SignedInUser();

        var workspaces = NoiseStudioConnection2.loadWorkspaces(user.Token, user.Client.Url);
        var session = LoadSession(user, "ws-rumore");

        Assert.Equal("Mario Rossi", user.DisplayName);
        Assert.Equal(new[] { "Cantiere Via Roma", "Caricamenti" }, workspaces.Select(w => w.name));
        Assert.Equal("sess-001", session.id);
        Assert.Equal("Facciata nord", session.name);
        // 1714557600 s = 2024-05-01 10:00:00 UTC, 1714561201 s = 11:00:01 UTC
        var single = Assert.Single(session.timeSingleMeasures);
        Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), single.minTimestamp.ToUniversalTime());
        Assert.Equal(new DateTime(2024, 5, 1, 11, 0, 1), single.maxTimestamp.ToUniversalTime());
        Assert.Single(session.timeOctaveMeasures);
        Assert.Empty(session.timeThirdOctaveMeasures);
    }

    [Fact]
    public void DownloadsOneMeasureIntoATimeHistory()
    {
        var user = _cloud.SignedInUser();
        var session = LoadSession(user, "ws-rumore");
        var nsc = new NoiseStudioConnection(user)
        {
            // Rome is UTC+2 in May: 12:00 to 13:30 there takes two hourly slices of the values.
            DateStart = Noon,
            DateEnd = Noon.AddMinutes(90),
            TimeZoneId = "Europe/Rome",
            SelectedWorkspace = new Workspace { id = "ws-rumore" },
        };
        string key = null;
        var downloaded = new ManualResetEventSlim();
        // The callback's session key is kept, because Misurazioni is indexed by it and
        // TempIdToSessionId maps it back to the cloud id.
        nsc.MeasureDownloaded = (measureEnd, dateEnd, index, misuraId, sessionId) => { key = sessionId; downloaded.Set(); };

        DownloadMisura.Reset();
        Assert.True(nsc.DownloadMisura(session.timeSingleMeasures[0], -1, session, false));
        Assert.True(downloaded.Wait(30000));

        // As BuildingTreeVM.ParsingMeasure does: the session becomes a document of the project.
        var document = TimeSerie.LoadDl5("progetto-1", "Facciata nord", nsc.Misurazioni[key]);
        var th = TimeSerie.GetTimeHistoryByDocId4(document.Id, "LAEQ_A_1000", 1000, false);
        Assert.Equal("sess-001", NoiseStudioConnection.TempIdToSessionId(key));
        // A 90-minute window starting at noon covers the slices starting at 12:00 and 13:00; each
        // slice gives two one-second values, so there are four values.
        Assert.Equal(new[] { 55.2, 56.1, 61.4, 60.0 }, th.Values.Select(v => v.Single()));
        Assert.Equal(new[] { Noon, Noon.AddSeconds(1), Noon.AddHours(1), Noon.AddHours(1).AddSeconds(1) }, th.Timestamps);
        Assert.Equal(1000, th.Period);
    }

    [Fact]
    public void DownloadsASessionIntoOctaveMeasureDocs()
    {
        var user = _cloud.SignedInUser();
        var session = LoadSession(user, "ws-rumore");
        var categories = session.timeSingleMeasures.Concat<SoundMeasure>(session.timeOctaveMeasures).ToList();
        var nsc = new NoiseStudioConnection(user)
        {
            DateStart = Noon,
            DateEnd = Noon.AddHours(2),
            TimeZoneId = "Europe/Rome",
            SelectedWorkspace = new Workspace { id = "ws-rumore" },
            SoundMeasureCategory = categories,
        };
        var ended = new ManualResetEventSlim();
        // As NoiseStudioVM does: each measure downloaded starts the next category of the session.
        nsc.MeasureDownloaded = (measureEnd, dateEnd, index, misuraId, sessionId) =>
        {
            // Chains the categories. With two categories, the callback for index 0 starts index 1,
            // and the callback for index 1 starts nothing, so only EndDownload ends the wait.
            if (index < categories.Count - 1)
                nsc.DownloadMisura(categories[index + 1], index + 1, session, false);
        };
        nsc.EndDownload = ended.Set;

        DownloadMisura.Reset();
        // Unlike the single downloads, this one passes index 0, which the callback above uses to
        // choose the next category.
        nsc.DownloadMisura(categories[0], 0, session, false);
        Assert.True(ended.Wait(30000));

        // Every category comes from the same session, so they all fill one Dl5: a single octave
        // document, and four single-measure values over the two hours.
        var dl5 = Assert.Single(nsc.Misurazioni.Values);
        var doc = Assert.Single(dl5.GetOctaveMeasureDocs());
        Assert.Equal(new[] { 125.0, 250, 500 }, doc.bands);
        Assert.Equal("sess-001", doc.CloudSessionId);
        Assert.Equal("ws-rumore", doc.CloudWorkspace);
        var th = dl5.GetTimeHistory(doc.measureId);
        Assert.Equal(new[] { new[] { 60.1, 58.3, 52.0 }, new[] { 62.5, 59.0, 53.4 } }, th.Values);
        Assert.Equal(new[] { Noon, Noon.AddHours(1) }, th.Timestamps);
        Assert.Equal(4, dl5.singleMeasures.values.Length);
    }

    [Fact]
    public async Task UploadsAFileThatBecomesASession()
    {
        var user = _cloud.SignedInUser();
        var nsc = new NoiseStudioConnection(user);

        // The service answers with a job id; the session that the upload creates carries that id
        // and the uploaded file's name as its source.
        string jobId = nsc.UploadFile("CloudData/ws-rumore/sess-001.dl5", "ws-upload", user.Token);
        var jobs = await nsc.GetWorkspaceJobs("ws-upload");
        var session = LoadSession(user, "ws-upload");

        Assert.Equal("COMPLETED", jobs.Single(j => j.id == jobId).kind);
        Assert.Equal("sess-001.dl5", session.source);
        Assert.Equal(jobId, session.id);
    }

    [Theory]
    [InlineData(".dl5")]
    [InlineData(".dodl")]
    public void ParsesALocalFile(string extension)
    {
        string path = "CloudData/ws-rumore/sess-001.dl5";
        if (extension == ".dodl")
        {
            path = Path.Combine(_cloud.DataFolder, "misure.dodl");
            // A using declaration disposes the zip at the end of the if block, so the archive is
            // complete before LocalParsing opens it; the file sits in DataFolder and is removed
            // with it.
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            zip.CreateEntryFromFile("CloudData/ws-rumore/sess-001.dl5", "sess-001.dl5");
        }
        var nsc = new NoiseStudioConnection(_cloud.NewUser());

        var dl5 = Assert.Single(nsc.LocalParsing(path));
        // Called before the assertions; the parsed Dl5 is already in memory, so its values can
        // still be read.
        nsc.DeleteTemporaryFolders();

        Assert.Equal("Facciata nord", dl5.name);
        Assert.Equal(new[] { 55.2, 56.1, 61.4, 60.0 }, dl5.GetTimeHistory("LAEQ_A_1000").Values.Select(v => v.Single()));
    }

    [Fact]
    public void LicenceServerRefusesAndTheLicenceStaysEmpty()
    {
        var license = new NsLicense();

        // The sign-in succeeds but the licence server refuses: Login returns false, the user's
        // display name is set, no module is enabled and the user has no licence.
        bool licensed = license.Login(_cloud.NewUser(), "segreta");

        Assert.False(licensed);
        Assert.Equal("Mario Rossi", license.LoggedUser.DisplayName);
        Assert.False(license.License.EnabledModules.Ens);
        Assert.False(license.License.EnabledModules.Sis);
        Assert.Null(license.LoggedUser.License);
    }
}
