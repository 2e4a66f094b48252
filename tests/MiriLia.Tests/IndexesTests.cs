using MiriLia.NsModules;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The insulation indexes of a partition as IndexesVM computes them: the levels of its positions
/// averaged (BuildingPartition.GetL…, GetRiverberi), then InsulationIndexes.InitIndexes through
/// Analisi.AnalisiIsolamento with the reference curves of the settings (UNI EN ISO 717-1/-2).
/// </summary>
public class IndexesTests
{
    static readonly double[] Terzi = [100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150];

    /// <summary>A partition whose positions have source levels L1 and receiving levels L1 − D, no background and T = T0 = 500 ms.</summary>
    static BuildingPartition Partizione(NoiseType tipo, IndexEnum indice, double[] D, params double[] L1)
    {
        var bp = new BuildingPartition { NoiseType = tipo, Area = 10, R1 = new Room { Volume = 25 }, R2 = new Room { Volume = 25 } };
        bp.Normativa = new NormativaBuilding { Indexes = [new IndexDescription(indice)] };
        foreach (var l1 in L1)
        {
            var p = bp.AddPosition("P" + l1);
            p.ReverberationTime = Terzi.ToDictionary(b => b, b => 500d);
            p.Lemittente = Terzi.Select(b => l1).ToArray();
            p.Lricevente = D.Select(d => l1 - d).ToArray();
            p.Lfondo = Terzi.Select(b => 0d).ToArray();
            p.BandeLivelli = Terzi;
        }
        Analisi.LoadModules();
        InsulationIndexes.InitIndexes(Analisi.AnalisiIsolamento, bp, bp.GetLemittente(Terzi), bp.GetLricevente(Terzi), bp.GetLfondo(Terzi),
            bp.GetRiverberi(Terzi), Terzi, bp.Ricevente, bp.Emittente, bp, Configurator.Instance.AirborneReferences,
            Configurator.Instance.ImpactReferences, new IndexesParameters { ReferenceFrequency = 500, SogliaDifferenza1 = 10, SogliaDifferenza2 = 6 });
        return bp;
    }

    [Fact]
    public void DnTw_with_C_and_Ctr_of_a_partition_from_its_positions()
    {
        double[] dnt = [30, 32, 35, 38, 40, 43, 46, 48, 50, 52, 54, 55, 56, 57, 58, 58];
        var bp = Partizione(NoiseType.Airborne, IndexEnum.DnT, dnt, 97, 107);
        // Energy mean of 97 and 107 dB: 97 + 10·lg((1 + 10)/2) = 104.40 dB; T is averaged arithmetically.
        Assert.Equal(104.403627, bp.GetLemittente(Terzi)[0], 5);
        Assert.Equal(500, bp.GetRiverberi(Terzi)[0]);
        // DnT = L1 − L2 (T = T0). The reference curve shifted by −1 dB leaves 29 dB of unfavourable
        // deviations: DnT,w = 52 − 1 = 51; C = 49.06 − 51 → −2, Ctr = 44.45 − 51 → −7, given added to the value.
        var dntw = bp.Indexes.Values[IndexEnum.DnT];
        for (int i = 0; i < dnt.Length; i++) Assert.Equal(dnt[i], dntw.ValuesPerBand[i], 6);
        Assert.Equal((51d, 49d, 44d, 29d), (dntw.Value, dntw.ValueC, dntw.ValueCtr, Math.Round(dntw.TotalUntowardDeviation, 6)));
        Assert.Equal(new Dictionary<IndexEnum, double> { { IndexEnum.DnT, 51 } }, bp.Indexes.GetGlobalIndexes(NoiseType.Airborne));
    }

    [Fact]
    public void LnTw_with_CI_of_an_impact_partition()
    {
        double[] lnt = [64, 64, 63, 63, 62, 62, 61, 60, 58, 56, 54, 52, 50, 48, 46, 44];
        // Receiving levels L'nT with the tapping machine (source levels of 0 dB are not used).
        var bp = Partizione(NoiseType.Impact, IndexEnum.LPrimenT, lnt.Select(l => -l).ToArray(), 0);
        // L'nT = Li − 10·lg(T/T0) = Li. Shifted by −1 dB the unfavourable deviations sum to 20 dB:
        // L'nT,w = 60 − 1 = 59; CI = 10·lg Σ10^(Li/10) (100–2500 Hz) − 15 − 59 = 72.06 − 74 → −2.
        var lntw = bp.Indexes.Values[IndexEnum.LPrimenT];
        Assert.Equal((59d, 57d, 20d), (lntw.Value, lntw.ValueC, lntw.TotalUntowardDeviation));
    }
}
