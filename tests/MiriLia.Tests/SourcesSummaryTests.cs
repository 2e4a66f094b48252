using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The sources summary: the levels that Analisi.AnalisiSorgenti computes for each source, as the
/// summary rows show them (LivelliSingoli), and the footer totals over the rows.
/// </summary>
public class SourcesSummaryTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);
    const string Doc = "misure/1";

    [Fact]
    public void Summary_rows_and_their_totals()
    {
        Analisi.LoadModules();
        // 1-s LAeq samples stamped at T0+1 … T0+10 s.
        double[] campioni = [50, 50, 50, 60, 70, 70, 60, 50, 50, 50];
        var serie = new TimeHistory
        {
            Name = "LAeq",
            Period = 1000,
            Timestamps = campioni.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
            Values = campioni.Select(l => new[] { l }).ToArray()
        };
        var a = new Sorgente { Id = "A", Name = "A", Intervalli = [new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(7))] };
        var b = new Sorgente { Id = "B", Name = "B", Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(2))] };
        var parametro = new RiassuntoParametro { Id = Doc, Name = "LAeq", Ponderazione = "C" };
        var righe = new[] { a, b }.Select(s =>
        {
            Analisi.AnalisiSorgenti.SetLivelli(new SetLivelliParameters(s, "LAeq", Doc, 1000, UnitàDiMisura.dB, [], null, null, false, null, serie, true));
            return new RiassuntoElement { Sorgente = s, Parametri = [parametro] };
        }).ToList();

        // A: 60, 70, 70, 60 over 4 s → LAeP = 10·lg(22·10^6 / 4) = 67.40 dB, LAFMax 70 dB at T0+5 s.
        var livelliA = a.LivelliSingoli[Doc];
        Assert.Equal(67.4036, (double)livelliA[LivelliSorgente.LAeP], 4);
        Assert.Equal((70d, T0.AddSeconds(5)), ((double)livelliA[LivelliSorgente.LAFMax], (DateTime)livelliA[LivelliSorgente.IstanteLAFMax]));
        Assert.Equal(TimeSpan.FromSeconds(4), livelliA[LivelliSorgente.DurataAttivazioni]);
        Assert.Equal(1, a.Ripetizioni);
        Assert.Equal("LCFMax", parametro.GetLabelParametro(LivelliSorgente.LAFMax));
        // Together: 10·lg((22·10^6 + 2·10^5) / 6 s) = 65.68 dB over 6 s; the lowest level is B's 50 dB at T0+1 s.
        Assert.Equal(65.6820, RiassuntoElement.LeqComplessivo(righe, Doc), 4);
        Assert.Equal((70d, T0.AddSeconds(5)), RiassuntoElement.Estremo(righe, Doc, true));
        Assert.Equal((50d, T0.AddSeconds(1)), RiassuntoElement.Estremo(righe, Doc, false));
        Assert.Equal(TimeSpan.FromSeconds(6), RiassuntoElement.Durata(righe, true));
    }
}
