using System.Drawing;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Db;

/// <summary>A chart of a report: its name, its caption and the picture taken of it (kept apart, see TimeSerie.GetReportScreenShot).</summary>
public class ReportGrafico
{
    public string Name { get; set; }
    public string Didascalia { get; set; }
    [JsonIgnore]
    public Bitmap ScreenShot { get; set; }
}

/// <summary>The levels of a source put in a report, by label.</summary>
public class ReportLivelliSorgente
{
    public string Name { get; set; }
    public Dictionary<string, object> Livelli { get; set; } = new();

    public override string ToString() => Name;
}

/// <summary>The picture of a report chart, stored under its project.</summary>
public class ReportScreenShot
{
    public string Id { get; set; }
    public byte[] Png { get; set; }
}

public static partial class TimeSerie
{
    private static string ScreenShotId(string name, string projectId) => $"{projectId}/ReportScreenShot/{name}";

    /// <summary>Stores the picture of the project's chart (replacing the one it had).</summary>
    public static void SaveReportScreenShot(string name, string projectId, Bitmap screenShot)
    {
        using var png = new MemoryStream();
        screenShot.Save(png, System.Drawing.Imaging.ImageFormat.Png);
        using var session = OpenSession();
        session.Store(new ReportScreenShot { Id = ScreenShotId(name, projectId), Png = png.ToArray() });
        session.SaveChanges();
    }

    /// <summary>The stored picture of the project's chart, null when there is none.</summary>
    public static Bitmap GetReportScreenShot(string name, string projectId)
    {
        using var session = OpenSession();
        var png = session.Load<ReportScreenShot>(ScreenShotId(name, projectId))?.Png;
        return png == null ? null : new Bitmap(new MemoryStream(png));
    }
}
