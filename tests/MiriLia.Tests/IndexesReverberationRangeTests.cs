using MiriLia.NsModules;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The indexes of a partition when its reverberation times cover the building's range
/// (50–5000 Hz) and its levels the standard's (100–3150 Hz), as IndexesVM reads them; and the
/// impact indexes rated as impact by the Indexes pane (IndexesTableVM).
/// </summary>
public class IndexesReverberationRangeTests
{
    static readonly double[] BandeEdificio = [50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000];
    static readonly double[] BandeNorma = [100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150];

    /// <summary>T (ms) at 50–80 Hz 2 s, at 100–250 Hz 1.6 s, at 315–3150 Hz 0.8 s, at 4000–5000 Hz 0.6 s.</summary>
    static double T(double b) => b < 100 ? 2000 : b <= 250 ? 1600 : b <= 3150 ? 800 : 600;

    [Fact]
    public void Levels_meet_the_reverberation_time_of_their_own_band()
    {
        double[] D = [38, 40, 41, 43, 46, 48, 50, 52, 53, 55, 56, 57, 58, 58, 59, 60];
        var normativa = new NormativaBuilding { FirstFrequency = 100, LastFrequency = 3150, Indexes = [new IndexDescription(IndexEnum.RPrime), new IndexDescription(IndexEnum.DnT)] };
        var bp = new BuildingPartition { NoiseType = NoiseType.Airborne, Area = 10, R1 = new Room { Volume = 50 }, R2 = new Room { Volume = 50 }, Normativa = normativa };
        // Two positions: L1 = 95, 96, … and 90, 91, … dB, L2 = L1 − D, background 20 dB; T 0.75 and 1.25 times T(f).
        foreach (var (l1, k) in new[] { (95d, 0.75), (90d, 1.25) })
        {
            var p = bp.AddPosition("P" + l1);
            p.ReverberationTime = BandeEdificio.ToDictionary(b => b, b => k * T(b));
            p.Lemittente = BandeNorma.Select((b, i) => l1 + i).ToArray();
            p.Lricevente = BandeNorma.Select((b, i) => l1 + i - D[i]).ToArray();
            p.Lfondo = BandeNorma.Select(b => 20d).ToArray();
            p.BandeLivelli = BandeNorma;
        }
        // IndexesVM: the bands of the reverberation table within the standard's range.
        var bands = BandeEdificio.Where(b => normativa.FirstFrequency <= b && b <= normativa.LastFrequency).ToArray();
        Analisi.LoadModules();
        InsulationIndexes.InitIndexes(Analisi.AnalisiIsolamento, bp, bp.GetLemittente(bands), bp.GetLricevente(bands), bp.GetLfondo(bands),
            bp.GetRiverberi(bands), bands, bp.Ricevente, bp.Emittente, bp, Configurator.Instance.AirborneReferences,
            Configurator.Instance.ImpactReferences, new IndexesParameters { T0Dvalue = 0.5, ReferenceFrequency = 500, SogliaDifferenza1 = 10, SogliaDifferenza2 = 6 });

        // By hand: L1 − L2 = D at every band (the energy means of both rooms move together), T the mean T(f).
        // R' = D + 10·lg(S·T/(0.16·V)) = D + 10·lg(1.25·T): D + 3.01 at 100–250 Hz, D at 315–3150 Hz.
        // The reference curve shifted by +4 dB leaves 31.0 dB of unfavourable deviations (+5: 42.0): R'w = 56;
        // C = −10·lg Σ10^((Li − R'i)/10) − 56 = −1.42 → −1, Ctr = −4.00 → −4 (given added to the value).
        var rw = bp.Indexes.Values[IndexEnum.RPrime];
        Assert.Equal(D[0] + 10 * Math.Log10(2), rw.ValuesPerBand[0], 6);
        Assert.Equal(D[15], rw.ValuesPerBand[15], 6);
        Assert.Equal((56d, 55d, 52d), (rw.Value, rw.ValueC, rw.ValueCtr));
        // DnT = D + 10·lg(T/T0): D + 5.05 at 100–250 Hz, D + 2.04 above. Shifted by +6 dB (30.6 dB): DnT,w = 58;
        // C = −1.38 → −1, Ctr = −3.95 → −4.
        var dntw = bp.Indexes.Values[IndexEnum.DnT];
        Assert.Equal((58d, 57d, 54d), (dntw.Value, dntw.ValueC, dntw.ValueCtr));
    }

    /// <summary>
    /// The Indexes pane (IndexesTableVM.InitTable) rates the selected index with the unfavourable
    /// deviations above the reference when its noise type is NoiseType.Hindex.
    /// </summary>
    [Theory]
    [InlineData(IndexEnum.Ln)]
    [InlineData(IndexEnum.LPrimen)]
    [InlineData(IndexEnum.LPrimenT)]
    public void The_indexes_pane_rates_impact_indexes_as_impact(IndexEnum indice)
    {
        double[] l = [64, 64, 63, 63, 62, 62, 61, 60, 58, 56, 54, 52, 50, 48, 46, 44];
        Analisi.LoadModules();
        var a = Analisi.AnalisiIsolamento;
        a.ReferenceFrequency = 500;
        var indexIsHindex = indice.ToNoiseType() == NoiseType.Hindex;
        var input = Facility.GetValuesWithBands(BandeNorma, l);
        var referencePerBands = Configurator.GetReferenceByIndex(indice, BandeNorma);
        var shifted = a.ReferencePlot(out _, input, referencePerBands, true, 32, indexIsHindex);
        var value = shifted[a.ReferenceFrequency];
        // ISO 717-2: the impact curve shifted by −1 dB leaves 20 dB of unfavourable deviations
        // (levels above it): 60 − 1 = 59.
        Assert.Equal(59, value);
    }
}
