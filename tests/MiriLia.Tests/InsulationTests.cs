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
    [InlineData(34, false, 58, 32)]
    // 15 + 2k is 31 at k = 8; the next step (33 dB) is not kept, nor is its sum reported.
    [InlineData(35, false, 58, 31)]
    // Impact, from above: 40 − k reaches 32 at k = 8.
    [InlineData(90, true, 58, 32)]
    public void Reference_shift_sum_is_as_large_as_possible_but_not_more_than_32_dB(double indice500, bool calpestio, double atteso500, double attesaSomma)
    {
        var riferimento = new Dictionary<double, InsulationReferenceValues>
        {
            [500] = new() { Third = 50 },
            [1000] = new() { Third = 50 }
        };
        var indice = new Dictionary<double, double> { [500] = indice500, [1000] = 50 };
        var curva = Engine().ReferencePlot(out var somma, indice, riferimento, true, 32, calpestio);
        Assert.Equal(atteso500, curva[500]);
        Assert.Equal(attesaSomma, somma);
    }
}
