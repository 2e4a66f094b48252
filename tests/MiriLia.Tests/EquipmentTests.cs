using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;

namespace MiriLia.Tests;

/// <summary>
/// Service-equipment levels (ISO 10052 survey, ISO 16032 engineering) through Analisi.AnalisiEquipment.
/// </summary>
public class EquipmentTests
{
    static IAnalysisEquipment Engine(bool engineering)
    {
        Analisi.LoadModules();
        var engine = Analisi.AnalisiEquipment;
        engine.EngineeringMethod = engineering;
        engine.PonderazioneA = new Dictionary<double, double> { [500] = -3.2, [1000] = 0 };
        return engine;
    }

    static readonly Dictionary<double, double> T = new() { [500] = 0.8, [1000] = 1.0, [2000] = 1.2 };

    [Fact]
    public void Survey_LASmax_nT_and_LAeq_nT_take_energy_mean_less_K_of_mean_T()
    {
        var engine = Engine(false);
        // L = 10·lg(mean 10^(L/10)) of 60, 62, 64 = 62.3; K = 10·lg(((0.8 + 1.0 + 1.2)/3)/0.5) = 3.0.
        Assert.Equal(59.3, engine.LASmax_nT(new() { [0] = [60, 62, 64] }, new(), T), 6);
        // 58, 60, 62 give 60.3.
        Assert.Equal(57.3, engine.LAeqmax_nT(new() { [0] = [58, 60, 62] }, new(), T), 6);
    }

    [Fact]
    public void Engineering_LASmax_nT_and_LAeq_nT_sum_weighted_bands_less_K()
    {
        var engine = Engine(true);
        // 53.2 − 3.2 at 500 Hz and 50 at 1000 Hz: 10·lg(2·10^5) = 53.0 (1 dB steps); K = 10·lg(1.0/0.5).
        var L = new Dictionary<double, double[]> { [500] = [53.2, 53.2, 53.2], [1000] = [50, 50, 50] };
        var fondo = new Dictionary<double, double[]> { [500] = [30], [1000] = [30] };
        var t = new Dictionary<double, double> { [500] = 0.5, [1000] = 1.5 };
        var expected = 53.0 - 10 * Math.Log10(2);
        Assert.Equal(expected, engine.LASmax_nT(L, fondo, t), 6);
        Assert.Equal(expected, engine.LAeqmax_nT(L, fondo, t), 6);
    }

    [Fact]
    public void Normalised_level_adds_ten_lg_A_over_A0()
    {
        var engine = Engine(false);
        // L'n = L + 10·lg(A/A0), A = 0.16·50/1.0 = 8: 62.3 − 3.0 − 10·lg(10·0.5/(0.16·50)) = 62.3 − 3.0 + 2.0.
        Assert.Equal(61.3, engine.LASmax_n(new() { [0] = [60, 62, 64] }, new(), T, 50), 6);
        // Engineering: the band's 62.3 sums to 62.0 (1 dB steps), K = 10·lg(1.0/0.5) unrounded.
        engine.EngineeringMethod = true;
        Assert.Equal(62.0 - 10 * Math.Log10(2) + 2.0, engine.LASmax_n(new() { [1000] = [60, 62, 64] }, new() { [1000] = [0] }, T, 50), 6);
    }

    [Theory]
    // Two readings: their energy mean 61.1, not the sum divided by 3.
    [InlineData(new double[] { 60, 62 }, 30, 61.0)]
    // 4.5 dB over the background, inside the 4–10 dB window: 50 + 10·lg(1 − 10^−0.45) = 48.1, corrected once, not
    // then taken as under 4 dB and zeroed.
    [InlineData(new double[] { 50, 50, 50 }, 45.5, 48.0)]
    public void Engineering_band_is_mean_of_its_readings_corrected_for_background(double[] letture, double fondo, double expected)
    {
        var engine = Engine(true);
        Assert.Equal(expected, engine.LAeqmax(new() { [1000] = letture }, new() { [1000] = [fondo] }), 6);
    }

    [Fact]
    public void NormAvgSpl_gives_plus_2_dB_for_50_m3_and_half_a_second()
    {
        // v2 + 10·lg(A/A0), A = 0.16·50/0.5 = 16 m².
        Assert.Equal(42.0, Engine(true).NormAvgSpl(40, 0.5, 50), 6);
    }
}
