using System.Text;
using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// What ReverbTableVM builds its reverberation rows from: the decay sectors of
/// Reverberation.GetSingleDecayIntervals, the order of SettoriDecadimento its loops walk, the
/// DecayType of an instrument's attachment (the decay line drawn from an instrument's time is checked in
/// ReverbTimePlotTests).
/// </summary>
public class ReverberationRowsTests
{
    /// <summary>90 dB (±0.5 dB) held for 1 s, then a decay of 60 dB in t60 ms down to a 30 dB background, every 10 ms.</summary>
    static TimeHistory RumoreInterrotto(double t60) => new()
    {
        Period = 10,
        Timestamps = Enumerable.Range(0, 300).Select(i => new DateTime(2024, 1, 1).AddMilliseconds(10 * i)).ToArray(),
        Values = Enumerable.Range(0, 300).Select(i => new[] { i < 100 ? 90 + (i % 2 == 0 ? 0.5 : -0.5) : Math.Max(30, 90 - 600 / t60 * (i - 99)) }).ToArray()
    };

    static double TempoSulSettore(Reverberation rev, Decadimento dec, TimeHistory th, SettoriDecadimento settore)
    {
        // As ReverbTableVM.CalcolaTempiDiRiverbero: the samples of the sector, fitted by the engine.
        var campioni = th.Filtra(dec.Valori.Settori[settore]);
        rev.CalcolaTempiDiRiverbero(dec, 500, DecayType.ConstantTime, settore, campioni.Timestamps.Select(t => t.ToOADate()).ToArray(), campioni.FirstValues.ToArray());
        return dec.DecayLine[500].TempoDiRiverbero;
    }

    [Theory]
    [InlineData(600)]
    [InlineData(1000)]
    public void Interrupted_noise_gives_EDT_from_the_decay_start_and_the_sectors_of_the_quality_indexes(double t60)
    {
        var th = RumoreInterrotto(t60);
        var rev = new Reverberation(5);
        // ReverbTableVM.GetDecadimentiPerBandaPerMisura reads a measured decay as ConstantTime.
        var dec = rev.GetSingleDecayIntervals(th, DecayType.ConstantTime);

        Assert.Equal(t60, TempoSulSettore(rev, dec, th, SettoriDecadimento.EDT), 0);
        // SetQualityIndexes: the T10 sector's Max is the background (read on the copy each dynamic
        // takes, SetDecadimentiPerMisuraPerDinamica), the T20 and T30 sectors give the curvature.
        Analisi.LoadModules();
        var q = Analisi.ReverberationQualityIndex;
        Assert.Equal(60.5, q.BKMax(dec.Valori.Max, dec.DeepCopy().Valori.Settori[SettoriDecadimento.DeterminationT10].Max).Value, 6);
        double t20 = TempoSulSettore(rev, dec, th, SettoriDecadimento.DeterminationT20), t30 = TempoSulSettore(rev, dec, th, SettoriDecadimento.DeterminationT30);
        Assert.Equal((t60, t60), (Math.Round(t20), Math.Round(t30)));
        Assert.True(q.Cu(t20 / 1000, t30 / 1000).IsValid);
    }

    [Fact]
    public void The_table_loops_walk_every_dynamic_of_a_decay_and_the_instrument_blocks_in_order()
    {
        // ReverbTableVM.SetRiverberiForMisura walks DinamicaSchroeder (DinamicaReferencedSchroeder for
        // impulses) up to Dinamica; each dynamic is read on the decay sector of the same name, and the
        // first one walked gives the position's reverberation time (SetReverberationTime).
        var percorse = new List<SettoriDecadimento>();
        for (SettoriDecadimento d = SettoriDecadimento.DinamicaReferencedSchroeder; d <= SettoriDecadimento.Dinamica; d++)
            percorse.Add(d);
        var dec = new Reverberation(5).GetSingleDecayIntervals(RumoreInterrotto(600), DecayType.ConstantTime);
        var dinamiche = new[] { SettoriDecadimento.DinamicaReferencedSchroeder, SettoriDecadimento.DinamicaSchroeder, SettoriDecadimento.EDT, SettoriDecadimento.T10, SettoriDecadimento.T20, SettoriDecadimento.T30,
            SettoriDecadimento.DeterminationT10, SettoriDecadimento.DeterminationT20, SettoriDecadimento.DeterminationT30 };
        Assert.Equal(dinamiche.Order(), dec.Valori.Settori.Keys.Where(percorse.Contains).Order());
        Assert.Equal((SettoriDecadimento)0, SettoriDecadimento.Decadimento);

        // ParseAttachmentReverberation reads an instrument's blocks in the same walk; SetRiverberiForMisura
        // adds an attached row to the interrupted-noise rows when it is ConstantTime.
        var testo = "{\"band-number\":1,\"band-order\":1,\"band-start\":500,\"metafields\":[\"Time\",\"Type\"],"
            + "\"dynamics\":[\"EDT\",\"T20\",\"T30\",\"TBest\"],\"correlation\":false,\"linearity\":false}\nTime,Type\n1000,INT_SOURCE,0.5,0.6,0.7,0.8\n1000,INT_IMPULSE,0.5,0.6,0.7,0.8";
        var (definizione, righe) = NsInstrReverberationDefinition.FromReverberationAttachment(new SoundSessionAttachment { Attachment = Encoding.UTF8.GetBytes(testo) });
        Assert.Equal(definizione.Dinamiche, percorse.Where(definizione.Dinamiche.Contains));
        Assert.Equal([DecayType.ConstantTime, DecayType.SchroederReferenced], righe.Select(r => r.Type));
    }
}
