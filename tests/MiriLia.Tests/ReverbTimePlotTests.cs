using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// What the reverberation time plot (ScottPlotReverbTime) draws a decay from: the series
/// ReverbTableVM.LoadSingleMeasure loads, the decay sectors the table builds on it and the bottom
/// level of each dynamic (ValoriDecadimento.DinamicaValue) the plot draws the dynamic's edges and
/// line down to.
/// </summary>
public class ReverbTimePlotTests
{
    /// <summary>
    /// As stored: real dates, a sample every 10 ms (not on the period's grid); 90 dB (±0.5 dB) held for
    /// 1 s, then a decay of 1 dB per sample (T 0.6 s) down to a 30 dB background.
    /// </summary>
    static TimeHistory SerieCaricata()
    {
        var th = new TimeHistory
        {
            Period = 10,
            Timestamps = Enumerable.Range(0, 300).Select(i => new DateTime(2024, 3, 5, 10, 0, 0).AddMilliseconds(10 * i + 0.3)).ToArray(),
            Values = Enumerable.Range(0, 300).Select(i => new[] { i < 100 ? 90 + (i % 2 == 0 ? 0.5 : -0.5) : Math.Max(30, 90 - (i - 99)) }).ToArray()
        };
        // ReverbTableVM.LoadSingleMeasure.
        th.NormalizeTimeStamps();
        return th;
    }

    /// <summary>The decay of the series as ReverbTableVM.GetDecadimentiPerBandaPerMisura builds it (with its widest dynamic).</summary>
    static Decadimento Decadimento(TimeHistory th)
    {
        var rev = new Reverberation(5);
        var dec = rev.GetSingleDecayIntervals(th, DecayType.ConstantTime);
        var interv = new IntervalloDateTime(dec.Intervallo.Start, dec.Valori.Settori[SettoriDecadimento.RumoreDiFondo].Start.AddMilliseconds(500));
        var dinamicaMax = rev.GetDinamicaMassima(th.Filtra(interv), 0, dec.Intervallo, dec.Valori.Max, DecayType.ConstantTime, new ReverberationSettings());
        dec.Valori.DinamicaMax = dinamicaMax.Item1;
        dec.Valori.Settori.Add(SettoriDecadimento.Dinamica, dinamicaMax.Item2);
        return dec;
    }

    [Theory]
    [InlineData(SettoriDecadimento.EDT)]
    [InlineData(SettoriDecadimento.T10)]
    [InlineData(SettoriDecadimento.T20)]
    [InlineData(SettoriDecadimento.T30)]
    [InlineData(SettoriDecadimento.DeterminationT20)]
    [InlineData(SettoriDecadimento.Dinamica)]
    public void A_dynamic_ends_where_the_decay_first_reaches_its_bottom_level(SettoriDecadimento dinamica)
    {
        var th = SerieCaricata();
        var dec = Decadimento(th);
        // ScottPlotReverbTime.DrawDecayLine draws a dynamic only when it has a bottom level, and
        // draws the right edge at the sector's end.
        double fondo = dec.Valori.DinamicaValue[dinamica];
        int fine = Array.IndexOf(th.Timestamps, dec.Valori.Settori[dinamica].End);
        var L = th.FirstValues.ToArray();
        Assert.True(L[fine] <= fondo && fondo < L[fine - 1], $"{L[fine - 1]} > {fondo} >= {L[fine]}");
    }

    [Fact]
    public void An_instrument_dynamic_ends_where_its_line_reaches_its_bottom_level()
    {
        // ReverbTableVM.ParseAttachmentReverberation: a block's time (s) times 1000, then the decay of the band;
        // here an instrument's TBest time of 600 ms, whose line falls 60 dB in that time.
        var dec = NsInstrDecdimento.CalcolaDecadimento(SettoriDecadimento.TBest, 1000, 600, 5, SerieCaricata(), 500, 0.99, 0.1);
        Assert.Equal(600, dec.DecayLine[500].TempoDiRiverbero, 0);
        Assert.Equal(dec.Valori.DinamicaValue[SettoriDecadimento.TBest], dec.DecayLine[500].Y(dec.Valori.Settori[SettoriDecadimento.TBest].End.ToOADate()), 6);
    }

    [Fact]
    public void The_plot_trims_the_samples_of_a_sector_and_keeps_its_edges_on_the_series_base()
    {
        var th = SerieCaricata();
        var settore = Decadimento(th).Valori.Settori[SettoriDecadimento.T20];
        // ScottPlotReverbTime: the x of a sample is its OLE date; the decay line is fitted on the
        // samples between the edges, read back as time since DateTime.MinValue.
        double left = settore.Start.ToOADate(), right = settore.End.ToOADate();
        var date0 = DateTime.FromOADate(0);
        var trimmed = th.Filtra(new IntervalloDateTime(DateTime.FromOADate(left).AddTicks(-date0.Ticks), DateTime.FromOADate(right).AddTicks(-date0.Ticks)), false);
        Assert.Equal(20, trimmed.Count);
        // AggiornaIntervalloDecadimento (and the interval a confirmation stores): DateTime.MinValue
        // plus the edge's time of day gives the sector back.
        Assert.Equal((settore.Start, settore.End), (DateTime.MinValue + DateTime.FromOADate(left).TimeOfDay, DateTime.MinValue + DateTime.FromOADate(right).TimeOfDay));
    }
}
