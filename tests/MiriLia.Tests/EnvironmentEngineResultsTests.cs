using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>What the environment program's engines give its screens.</summary>
public class EnvironmentEngineResultsTests
{
    static readonly DateTime Giorno = new(2026, 1, 1);

    [Fact]
    public void The_spectrum_toolbar_gives_the_energy_and_arithmetic_mean_spectra()
    {
        // Bands 100 and 1000 Hz over three spectra (60/40, 70/40, 80/40 dB). Energy mean of the 100 Hz band:
        // 10·lg((10^6 + 10^7 + 10^8) / 3) = 75.68 dB; arithmetic mean 70 dB; the 1000 Hz band 40 dB in both.
        var t = Enumerable.Range(1, 3).Select(i => Giorno.AddSeconds(i)).ToArray();
        var spettri = SpettriMedi.GetSpettri([100, 1000], t, [[60, 40], [70, 40], [80, 40]], UnitàDiMisura.dB, []);

        Assert.Equal([75.682, 40], spettri[SpettriMediEnum.SpettroMedioLogaritmico].Select(s => Math.Round(s.Value, 3)));
        Assert.Equal([70.0, 40], spettri[SpettriMediEnum.SpettroMedioAritmetico].Select(s => s.Value));
    }
}
