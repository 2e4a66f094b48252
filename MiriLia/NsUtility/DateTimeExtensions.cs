namespace MiriLia.NsUtility;

public static class DateTimeExtensions
{
    /// <summary>True when the time of day lies in the day-time range [Start, End) of oreDiurne.</summary>
    public static bool IsDiurno(this DateTime istante, IntervalloDateTime oreDiurne) =>
        oreDiurne.Start.TimeOfDay <= istante.TimeOfDay && istante.TimeOfDay < oreDiurne.End.TimeOfDay;

    /// <summary>The instant rounded to the nearest whole second.</summary>
    public static DateTime RoundToSecond(this DateTime istante) =>
        new DateTime((istante.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, istante.Kind);

    /// <summary>The instant rounded to the nearest multiple of periodo milliseconds (as it is when periodo is not positive).</summary>
    public static DateTime RoundToMilliSecond(this DateTime istante, double periodo)
    {
        var passo = (long)(periodo * TimeSpan.TicksPerMillisecond);
        return passo <= 0 ? istante : new DateTime((istante.Ticks + passo / 2) / passo * passo, istante.Kind);
    }
}

public static class Facility
{
    /// <summary>The values keyed by their band (both in the same order).</summary>
    public static Dictionary<double, double> GetValuesWithBands(double[] bands, double[] values) =>
        bands.Zip(values).ToDictionary(b => b.First, b => b.Second);

    /// <summary>A frequency label with the unit, in kilo from 1000 up: "125 Hz", "2 kHz".</summary>
    public static string GetKilo(this string valore, string unità)
    {
        if (double.TryParse(valore, out var v) && v >= 1000)
            return $"{v / 1000} k{unità}";
        return $"{valore} {unità}";
    }

    /// <summary>
    /// Asks the update site (urlBase) for the program versions newer than version, in the language
    /// lang (pre-releases too when preRelease): the JSON answer, or null when the site does not answer.
    /// </summary>
    public static async Task<string> GetVersioni(string urlBase, string version, bool preRelease, string lang)
    {
        using var client = new HttpClient();
        var answer = await client.GetAsync($"{urlBase}Update/Upgrade/versioni.php?version={Uri.EscapeDataString(version)}&preRelease={(preRelease ? 1 : 0)}&lang={lang}");
        return answer.IsSuccessStatusCode ? await answer.Content.ReadAsStringAsync() : null;
    }
}
