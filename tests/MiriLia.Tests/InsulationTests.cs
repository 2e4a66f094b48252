using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsModules;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// Insulation per band (ISO 16283), octave values and single-number ratings (ISO 717-1/-2)
/// through Analisi.AnalisiIsolamento. Reverberation times are in ms; the receiving room is the
/// engine's default 25 m³ room.
/// </summary>
public class InsulationTests
{
    static readonly double[] Terzi = [100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150];

    static IAnalysisInsulation Engine()
    {
        Analisi.LoadModules();
        return Analisi.AnalisiIsolamento;
    }

    static void Uguali(double[] attesi, double[] valori)
    {
        Assert.Equal(attesi.Length, valori.Length);
        for (int i = 0; i < attesi.Length; i++) Assert.Equal(attesi[i], valori[i], 6);
    }

    static Dictionary<double, T> PerBanda<T>(IEnumerable<T> valori) => Terzi.Zip(valori).ToDictionary(p => p.First, p => p.Second);

    [Fact]
    public void Per_band_indexes_from_levels_and_reverberation_times()
    {
        var engine = Engine();
        double[] L1 = [90, 90], L2 = [50, 50], Lb = [20, 20], T = [500, 1000];
        // A = 0.16·25/T: 8 and 4 m².
        // DnT = L1 − L2 + 10·lg(T/T0).
        Uguali([40, 40 + 10 * Math.Log10(2)], engine.DnT(L1, L2, Lb, T));
        // R' = L1 − L2 + 10·lg(S/A), S = 12 m².
        Uguali([41.760913, 44.771213], engine.Rprimo(L1, L2, Lb, T, new BuildingPartition { Area = 12 }));
        // D2m,n = D2m − 10·lg(A/A0).
        Uguali([40.969100, 43.979400], engine.Dls_2m_n(L1, L2, Lb, T, null));
        // L'nT = Li − 10·lg(T/T0).
        Uguali([50, 50 - 10 * Math.Log10(2)], engine.Lprimo_nT(L2, Lb, T, null));
    }

    static readonly Dictionary<double, InsulationReferenceValues> Aereo = PerBanda(
        new (double Rif, double C, double Ctr)[]
        {
            (33, -29, -20), (36, -26, -20), (39, -23, -18), (42, -21, -16), (45, -19, -15), (48, -17, -14), (51, -15, -13), (52, -13, -12),
            (53, -12, -11), (54, -11, -9), (55, -10, -8), (56, -9, -9), (56, -9, -10), (56, -9, -11), (56, -9, -13), (56, -9, -15)
        }.Select(v => new InsulationReferenceValues { Third = v.Rif, C = v.C, Ctr = v.Ctr }));

    [Fact]
    public void DnTw_with_C_and_Ctr_by_reference_curve_shift()
    {
        var engine = Engine();
        var dnt = PerBanda<double>([30, 32, 35, 38, 40, 43, 46, 48, 50, 52, 54, 55, 56, 57, 58, 58]);
        // Shifted by −1 dB the unfavourable deviations sum to 29 dB (by 0 dB: 41): DnT,w = 52 − 1.
        var curva = engine.ReferencePlot(out _, dnt, Aereo, true);
        Assert.Equal(51, curva[500]);
        // C = −10·lg Σ10^((Li − Di)/10) − DnT,w = 49.06 − 51; Ctr = 44.45 − 51.
        Assert.Equal(-2, engine.C1(51, dnt, Aereo, true));
        Assert.Equal(-7, engine.C2(51, dnt, Aereo, true));
    }

    [Fact]
    public void LnTw_with_CI_by_reference_curve_shift()
    {
        var engine = Engine();
        var riferimento = PerBanda(new double[] { 62, 62, 62, 62, 62, 62, 61, 60, 59, 58, 57, 54, 51, 48, 45, 42 }
            .Select(v => new InsulationReferenceValues { Third = v }));
        var lnt = PerBanda<double>([64, 64, 63, 63, 62, 62, 61, 60, 58, 56, 54, 52, 50, 48, 46, 44]);
        // Shifted by −1 dB the unfavourable deviations sum to 20 dB (by −2 dB: 33): L'nT,w = 60 − 1.
        var curva = engine.ReferencePlot(out _, lnt, riferimento, true, 32, true);
        Assert.Equal(59, curva[500]);
        // CI = 10·lg Σ10^(Li/10) (100–2500 Hz) − 15 − L'nT,w = 72.06 − 15 − 59.
        Assert.Equal(-2, engine.C1(59, lnt.Where(b => b.Key <= 2500).ToDictionary(), riferimento, true, isCalpestio: true));
    }

    [Fact]
    public void A_zero_reverberation_time_gives_no_infinite_value()
    {
        var risultato = Engine().DnT([90, 90], [50, 50], [20, 20], [500, 0]);
        Assert.All(risultato, v => Assert.True(double.IsFinite(v)));
    }

    [Fact]
    public void Octave_R_and_DnT_are_minus_10_lg_of_the_mean_transmission()
    {
        var engine = Engine();
        // −10·lg((10^−6 + 10^−6 + 10^−5)/3) = 53.98.
        double[] terzi = [60, 60, 50, 40, 40, 40];
        Uguali([53.979400, 40], engine.Rprimo_Oct(terzi));
        Uguali([53.979400, 40], engine.DnT_Oct(terzi));
    }

    [Fact]
    public void Facade_octave_values_take_the_outdoor_level_as_L1()
    {
        var engine = Engine();
        double[] L1 = [80, 80, 80, 80, 80, 80], L2 = [40, 40, 40, 40, 40, 40], Lb = [10, 10, 10, 10, 10, 10];
        // The octave sums of 80 and 40 dB differ by 40 dB; T = T0 in every third.
        Uguali([40, 40], engine.Dls_2m_n_T_Oct(L1, L2, Lb, [500, 500, 500, 500, 500, 500]));
        // Toct = (0.8 + 1.0 + 1.2)/3 = 1 s, A = 0.16·25/1 = 4 m²: 40 − 10·lg(4/10).
        Uguali([43.979400, 43.979400], engine.Dls_2m_n_Oct(L1, L2, Lb, [800, 1000, 1200, 800, 1000, 1200], null));
    }

    [Theory]
    // Airborne: unfavourable deviations 16 + 2k reach exactly 32 dB at k = 8.
    [InlineData(34, false, 58)]
    // Impact, from above: 40 − k reaches 32 at k = 8.
    [InlineData(90, true, 58)]
    public void Reference_shift_sum_is_as_large_as_possible_but_not_more_than_32_dB(double indice500, bool calpestio, double atteso500)
    {
        var riferimento = new Dictionary<double, InsulationReferenceValues>
        {
            [500] = new() { Third = 50 },
            [1000] = new() { Third = 50 }
        };
        var indice = new Dictionary<double, double> { [500] = indice500, [1000] = 50 };
        var curva = Engine().ReferencePlot(out _, indice, riferimento, true, 32, calpestio);
        Assert.Equal(atteso500, curva[500]);
    }
}
