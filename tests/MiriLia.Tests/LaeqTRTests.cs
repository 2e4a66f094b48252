using MiriLia.NsUtility;
using Xunit;

namespace MiriLia.Tests;

/// <summary>The events of a source: the levels of each interval that NsLaeqTR sums into the LAeq,TR.</summary>
public class LaeqTRTests
{
    [Fact]
    public void IntervalloSorgente_EnergyMeanOfItsSamplesAndSel()
    {
        // 10 s event: samples at 10:00:01..10:00:10, five at 70 dB and five at 80 dB; the sample at
        // the start (10:00:00) and the one after the end are outside it.
        var start = new DateTime(2024, 5, 6, 10, 0, 0);
        var livelli = new double[] { 100, 70, 80, 70, 80, 70, 80, 70, 80, 70, 80, 100 };
        var misura = new TimeHistory
        {
            Timestamps = livelli.Select((_, i) => start.AddSeconds(i)).ToArray(),
            Values = livelli.Select(l => new[] { l }).ToArray()
        };

        var evento = new IntervalloSorgente(new IntervalloDateTime(start, start.AddSeconds(10)), misura);

        // Leq = 10·lg((5·10^7 + 5·10^8) / 10) = 10·lg(5.5·10^7) = 77.404; SEL = Leq + 10·lg(10 s) = 87.404
        Assert.Equal(10, evento.NumCampioni);
        Assert.Equal(77.404, evento.Leq, 3);
        Assert.Equal(87.404, evento.Sel, 3);
    }
}
