using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// Source search (time filter, thresholds, events), their Leq/SEL/Lmax and the environmental and
/// corrected levels, through Analisi.AnalisiSorgenti.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class SourcesTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);
    const string Doc = "misure/1";
    const string Serie = "LAeq";

    static IAnalysisSources Engine()
    {
        Analisi.LoadModules();
        return Analisi.AnalisiSorgenti;
    }

    /// <summary>Samples stamped at the end of each 1 s period, from T0 + 1 s.</summary>
    static TimeHistory Misura(params double[] livelli) => new()
    {
        Name = Serie,
        Period = 1000,
        Timestamps = livelli.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
        Values = livelli.Select(l => new[] { l }).ToArray()
    };

    static readonly double[] Campioni = [50, 50, 50, 60, 70, 70, 60, 50, 50, 50];

    /// <summary>A fresh database holding the series of Misura under Doc (and more series when given).</summary>
    static void Database(params (string Nome, TimeHistory Th)[] serie)
    {
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        using var session = TimeSerie.OpenSession();
        foreach (var (nome, th) in serie)
            for (int i = 0; i < th.Count; i++)
                session.TimeSeriesFor(Doc, nome).Append(th.Timestamps[i], th.Values[i]);
        session.SaveChanges();
    }

    static Dictionary<LivelliSorgente, List<object>> Livelli(IAnalysisSources engine, Sorgente s, TimeHistory caricata)
    {
        engine.SetLivelli(new SetLivelliParameters(s, Serie, Doc, 1000, UnitàDiMisura.dB, [], null, null, false, null, caricata));
        return s.Livelli[Doc];
    }

    static double Leq(params double[] l) => 10 * Math.Log10(l.Average(v => Math.Pow(10, v / 10)));

    [Fact]
    public void Time_filter_source_with_its_Leq_SEL_and_Lmax_read_from_the_database()
    {
        var engine = Engine();
        Database((Serie, Misura(Campioni)));
        var pars = new SourceParameters { SorgenteName = "S", MisuraPrincipale = Serie, FiltroTime = [new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(7))] };

        var s = engine.GetSources(Doc, pars);
        var livelli = Livelli(engine, s, null);

        // The samples in (T0+3 s, T0+7 s]: 60, 70, 70, 60 → Leq = 10·lg(22·10^6 / 4) = 67.40 dB,
        // SEL = Leq + 10·lg 4 s = 73.42 dB, Lmax 70 dB at T0+5 s.
        Assert.Equal([new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(7))], s.Intervalli, Same);
        Assert.Equal(67.4036, (double)livelli[LivelliSorgente.Leq][0], 4);
        Assert.Equal(73.4242, (double)livelli[LivelliSorgente.LeqSel][0], 4);
        Assert.Equal(70.0, livelli[LivelliSorgente.Lmax][0]);
        Assert.Equal(T0.AddSeconds(5), livelli[LivelliSorgente.LmaxDateTime][0]);
    }

    [Fact]
    public void Threshold_source_opens_at_activation_and_closes_below_deactivation()
    {
        var engine = Engine();
        var th = Misura(Campioni);
        var pars = new SourceParameters
        {
            MisuraPrincipaleCaricata = th,
            FiltroTime = [new IntervalloDateTime(T0, T0.AddSeconds(10))],
            SoglieAttivazione = new Intervallo<double> { Start = 65 },
            SogliaDisattivazione = 55
        };

        var s = engine.GetSources(Doc, pars);
        var livelli = Livelli(engine, s, th);

        // Opens one period before the first sample ≥ 65 (T0+5 s), stays open while ≥ 55 (up to
        // T0+7 s): 70, 70, 60 → Leq = 10·lg(21·10^6 / 3) = 68.45 dB, SEL = 10·lg(21·10^6) = 73.22 dB.
        Assert.Equal([new IntervalloDateTime(T0.AddSeconds(4), T0.AddSeconds(7))], s.Intervalli, Same);
        Assert.Equal(68.4510, (double)livelli[LivelliSorgente.Leq][0], 4);
        Assert.Equal(73.2222, (double)livelli[LivelliSorgente.LeqSel][0], 4);
        Assert.Equal(70.0, livelli[LivelliSorgente.Lmax][0]);

        // A level threshold with no band parameters is the same search (it failed: no source).
        pars.BandsParameters = null;
        Assert.Equal([new IntervalloDateTime(T0.AddSeconds(4), T0.AddSeconds(7))], engine.GetSources(Doc, pars)?.Intervalli, Same);
    }

    static SourceParameters Eventi(TimeHistory th, bool connesso) => new()
    {
        MisuraPrincipaleCaricata = th,
        FiltroTime = [new IntervalloDateTime(T0, T0.AddSeconds(10))],
        SoglieAttivazione = new Intervallo<double> { Start = 55 },
        SogliaDisattivazione = 55,
        SogliaEvento = 5,
        EventoConnesso = connesso
    };

    [Fact]
    public void Event_is_the_part_of_a_source_within_SogliaEvento_of_its_maximum()
    {
        var engine = Engine();
        var th = Misura(50, 50, 60, 70, 68, 61, 50, 50, 50, 50);

        var s = engine.GetSources(Doc, Eventi(th, false));
        var livelli = Livelli(engine, s, th);

        // The source (T0+2 s, T0+6 s] peaks at 70; the event is where it is ≥ 70 − 5 = 65: 70 and 68,
        // i.e. (T0+3 s, T0+5 s]. Leq = 10·lg((10^7 + 10^6.8)/2) = 69.11 dB, SEL = Leq + 10·lg 2 = 72.12 dB.
        Assert.Equal([new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(5))], s.Intervalli, Same);
        Assert.Equal(Leq(70, 68), (double)livelli[LivelliSorgente.Leq][0], 6);
        Assert.Equal(Leq(70, 68) + 10 * Math.Log10(2), (double)livelli[LivelliSorgente.LeqSel][0], 6);
        Assert.Equal(70.0, livelli[LivelliSorgente.Lmax][0]);
    }

    [Fact]
    public void Connected_event_is_kept()
    {
        var engine = Engine();
        var th = Misura(50, 50, 60, 70, 68, 61, 50, 50, 50, 50);

        var s = engine.GetSources(Doc, Eventi(th, true));

        // The sub-interval holding the maximum (T0+4 s) is the event; it was found and then dropped.
        Assert.Equal([new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(5))], s.Intervalli, Same);
    }

    [Fact]
    public void Threshold_search_with_no_time_filter_takes_the_whole_measurement()
    {
        var engine = Engine();
        var pars = new SourceParameters
        {
            MisuraPrincipaleCaricata = Misura(Campioni),
            SoglieAttivazione = new Intervallo<double> { Start = 65 },
            SogliaDisattivazione = 55
        };

        // Same source as with a filter over the whole measurement (it failed: no source).
        Assert.Equal([new IntervalloDateTime(T0.AddSeconds(4), T0.AddSeconds(7))], engine.GetSources(Doc, pars)?.Intervalli, Same);
    }

    [Fact]
    public void Relative_thresholds_apply_to_the_excess_over_the_reference_series()
    {
        var engine = Engine();
        Database((Serie, Misura(Campioni)), ("Fondo", Misura(Enumerable.Repeat(50.0, 10).ToArray())));
        var pars = new SourceParameters
        {
            MisuraPrincipale = Serie,
            MisuraRiferimento = "Fondo",
            SoglieAttivazione = new Intervallo<double> { Start = 15 },
            SogliaDisattivazione = 5
        };

        // Excess over 50 dB: 0, 0, 0, 10, 20, 20, 10, 0 …: opens before the first ≥ 15 (T0+5 s), open
        // while ≥ 5 (to T0+7 s). It failed: the reference was never read.
        Assert.Equal([new IntervalloDateTime(T0.AddSeconds(4), T0.AddSeconds(7))], engine.GetSources(Doc, pars)?.Intervalli, Same);
    }

    [Fact]
    public void Interval_levels_give_the_weighted_Leq_the_isolation_program_reads()
    {
        var engine = Engine();

        var livelli = engine.GetLivelliPerIntervallo(new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(7)), Misura(Campioni));

        // 60, 70, 70, 60 over 4 s: 67.40 dB under LeqPond, as NsMisuraViewWithType reads it (it read 0).
        Assert.Equal(Leq(60, 70, 70, 60), (double)livelli.GetValueOrDefault(LivelliSorgente.LeqPond, 0d), 6);
        // An interval of one sample has no sample step: no levels, where it threw.
        Assert.Empty(engine.GetLivelliPerIntervallo(new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(4)), Misura(Campioni)));
    }

    [Fact]
    public void Energy_read_from_the_database_leaves_the_masked_samples_out_and_the_callers_masks_alone()
    {
        var engine = (NsAnalysisSources)Engine();
        Database((Serie, Misura(Campioni)));
        var s = new Sorgente();
        var maschere = new List<IntervalloDateTime> { new(T0.AddSeconds(4), T0.AddSeconds(6)) };

        var energia = engine.EnergiaComplessiva(s, Doc, Serie, [new IntervalloDateTime(T0, T0.AddSeconds(10))], maschere, TimeSpan.FromSeconds(1), out var dt);

        // The two 70 dB samples are masked: 6·10^5 + 2·10^6 = 2.6·10^6 over 8 s; the mask list was cleared.
        Assert.Equal(2.6e6, energia[0], 0);
        Assert.Equal(TimeSpan.FromSeconds(8), s.DurataComplessiva);
        Assert.Single(maschere);
    }

    [Fact]
    public void Environmental_and_corrected_level_in_a_time_slot()
    {
        var engine = Engine();
        var th = Misura(Campioni);
        var s = engine.GetSources(Doc, new SourceParameters { FiltroTime = [new IntervalloDateTime(T0.AddSeconds(3), T0.AddSeconds(7))] });
        s.Tonali = new ComponentiTonali { TonaliSingole = [new SingolaTonale { Band = 125, Confermata = true, FasciaOrariaName = "Diurno" }] };
        s.Impulsi = [new ImpulsiSorgente { Penalty = new LimitiEPenalitàImpulsi { NomeFascia = "Diurno", Penalità = 3 } }];
        var diurno = new FasciaOraria { Name = "Diurno", Start = new DateTime(1, 1, 1, 6, 0, 0), End = new DateTime(1, 1, 1, 22, 0, 0) };

        var r = engine.CalcolaLivelloCorretto(new CalcolaLivelloCorrettoParameters
        {
            s = s,
            md = new MeasureDoc { Id = Doc, parameter = Serie, period = 1000 },
            fo = diurno,
            durataSorgente = TimeSpan.FromHours(1),
            maschere = [],
            loadedSerie = th,
            normativa = new Normativa { PenaltyTonale = new PenaltyTonale { Kt = 3, Kb = 3, SogliaBassaFrequenza = 200 } },
            bonusTempoParziale = true
        });

        // LAeq of 60, 70, 70, 60 = 67.40 dB; LA = LAeq + 10·lg(1 h / 16 h) = 55.36 dB;
        // LC = LA + Ki 3 + Kt 3 (no Kb by day: DM 16/3/1998 gives it at night) − 5 (source time ≤ 15 min) = 56.36 dB.
        Assert.Equal(Leq(60, 70, 70, 60), r.LAeq, 6);
        Assert.Equal(Leq(60, 70, 70, 60) - 10 * Math.Log10(16), r.LA, 6);
        Assert.Equal(Leq(60, 70, 70, 60) - 10 * Math.Log10(16) + 1, r.LC, 6);
        Assert.Equal(r.LC, s.LivelloCorretto["Diurno"]);
    }

    static readonly IEqualityComparer<IntervalloDateTime> Same = EqualityComparer<IntervalloDateTime>.Create(
        (a, b) => a.Start == b.Start && a.End == b.End, i => i.Start.GetHashCode());
}
