using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The most disturbing period of each time slot and day (PeriodoMaggiorRumore).</summary>
public class PeriodoMaggiorRumoreTests
{
    [Fact]
    public void Window_with_the_highest_Leq_per_slot_and_day()
    {
        var giorno = new DateTime(2026, 1, 1);
        // Hourly Leq stamped 07:00 … 12:00 (the hours 06–12): 50, 60, 70, 70, 50, 40 dB.
        var serie = new TimeHistory
        {
            Period = 3_600_000,
            Timestamps = Enumerable.Range(7, 6).Select(h => giorno.AddHours(h)).ToArray(),
            Values = [[50], [60], [70], [70], [50], [40]]
        };
        var fasce = new List<FasciaOraria>
        {
            new() { Name = "Diurno", Start = giorno.AddHours(6), End = giorno.AddHours(22) },
            new() { Name = "Notturno", Start = giorno.AddHours(22), End = giorno.AddHours(6) },
        };

        var periodi = PeriodoMaggiorRumore.Calcola(serie, TimeSpan.FromHours(2), fasce);

        // Two-hour windows ending 08 … 12: 57.40, 67.40, 70.00, 67.03, 48.01 dB; the night slot
        // holds no sample of the series.
        var periodo = Assert.Single(periodi);
        Assert.Equal(("Diurno", giorno, giorno.AddHours(8), giorno.AddHours(10)), (periodo.Fascia, periodo.Giorno, periodo.Intervallo.Start, periodo.Intervallo.End));
        Assert.Equal(70, periodo.Leq, 6);
    }
}
